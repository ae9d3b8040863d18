/*
 * Builds a scene from a JSON object, holding its id and its steps in file order. StepWithID
 * searches that list.
 */
using SimpleJSON;
using System.Collections.Generic;

public class HTMLContentScene

{
	public readonly string identifier;
	public readonly List<HTMLContentStep> steps = new List<HTMLContentStep>();

	public HTMLContentScene(JSONNode json)
	{
		identifier = (string)json["id"];
		JSONArray stepsArray = json["steps"].AsArray;
		if (stepsArray != null)
		{
			foreach (JSONNode step in stepsArray)
			{
				steps.Add(new HTMLContentStep(step));
			}
		}
		else if (json["steps"] != null)
		{
			steps.Add(new HTMLContentStep(json["steps"]));
		}
	}

	public HTMLContentStep StepWithID(string id)
	{
		foreach (HTMLContentStep step in steps)
		{
			if (step.identifier == id)
			{
				return step;
			}
		}

		// Returns the first step with a matching id, or null if there is none.
		return null;
	}
}
