/*
 * Reads a sound entry's id and file path from JSON.
 */
using SimpleJSON;

public class HTMLContentSound

{
	public readonly string identifier;
	public readonly string path;

	public HTMLContentSound(JSONNode json)
	{
		identifier = (string)json["id"];
		path = (string)json["path"];
	}
}
