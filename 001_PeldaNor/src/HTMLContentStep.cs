/*
 * Reads one scene step from JSON: its id, previous/next button flags, speech text and duration,
 * and a first-speech flag.
 */
using UnityEngine;
using SimpleJSON;

public class HTMLContentStep

{
	public readonly string identifier;
	public readonly bool nextButton;
	public readonly bool previousButton;
	public readonly string speech;
	public readonly int speechDuration;
	public readonly bool firstSpeech;

	public HTMLContentStep(JSONNode json)
	{
		identifier = (string)json["id"];

		JSONNode buttons = json["buttons"];

		// Without a "buttons" object, both button flags keep their default of false.
		if (buttons != null)
		{
			previousButton = buttons["prev"].AsBool;
			nextButton = buttons["next"].AsBool;
		}

		speech = (string)json["speech"];
		speechDuration = json["speechduration"].AsInt;
		firstSpeech = json["firstSpeech"].AsBool;
	}
}
