using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The descriptor object for the HTML content. Describes which sounds and scenes exist, the homepage,
/// and whether the content is a game or a story.
/// </summary>
public class HTMLContentDescriptor
{
    public readonly HTMLContentHomepage homepage;
    public readonly HTMLContentType contentType;
    public readonly HTMLContentLangDirection langDirection;
    public readonly List<HTMLContentSound> sounds = new List<HTMLContentSound>();
    public readonly List<HTMLContentScene> scenes = new List<HTMLContentScene>();

    /// <summary>
    /// Creates a descriptor from json. 
    /// </summary>
    public HTMLContentDescriptor (JSONNode json)
    {
        // parse homepage
        JSONNode homeJson = json ["homepage"];
        // Without a "homepage" entry the homepage field stays null.
        if (homeJson != null) {
            homepage = new HTMLContentHomepage (homeJson);
        }

        // parse sounds
        JSONArray sArr = json ["sounds"].AsArray;
        // A non-array value is read as a single sound, so the list holds one entry in that case.
        if (sArr == null) {
            JSONNode soundNode = json ["sounds"];
            sounds.Add (new HTMLContentSound (soundNode)); // we'll only support one
        } else {
            foreach (JSONNode sound in sArr) {
                sounds.Add (new HTMLContentSound (sound));
            }
        }

        // parse scenes
        JSONArray kArr = json ["scenes"].AsArray;
        // As with sounds, a single non-array scene becomes a one-entry list.
        if (kArr == null) {
            JSONNode sceneNode = json ["scenes"];
            scenes.Add (new HTMLContentScene (sceneNode)); // we'll only support one
        } else {
            foreach (JSONNode scene in kArr) {
                scenes.Add (new HTMLContentScene (scene));
            }
        }

        JSONNode dirJson = json ["langDirection"];
        if (dirJson != null) {
            langDirection = langDirectionFromString ((string)dirJson);
        }

        string ctInstr = (string)json ["contentType"];
        // Any value other than exactly "story", including a missing one, makes the content a Game.
        if (ctInstr == "story") {
            contentType = HTMLContentType.Story;
        } else {
            contentType = HTMLContentType.Game;
        }
    }

    public HTMLContentLangDirection langDirectionFromString (string str)
    {
        // The match is exact and case-sensitive, so "LTR" or any other value yields RightToLeft.
        if (str == "ltr") {
            return HTMLContentLangDirection.LeftToRight;
        } else {
            return HTMLContentLangDirection.RightToLeft;
        }
    }

    public HTMLContentScene sceneWithID (string sceneID)
    {
        // With duplicate ids the first scene in list order wins; returns null when none match.
        foreach (var scene in scenes) {
            if (scene.identifier == sceneID) {
                return scene;
            }
        }
        return null;
    }

    public HTMLContentSound soundWithID (string soundID)
    {
        foreach (var sound in sounds) {
            if (sound.identifier == soundID) {
                return sound;
            }
        }
        return null;
    }

    public bool isHomepage (string sceneID, string stepID)
    {
        // Both the scene and the step must match.
        return homepage.sceneIdentifier == sceneID && homepage.stepIdentifier == stepID;
    }
}

/// <summary>
/// Homepage descriptor class, part of HTMLContentDescriptor.
/// </summary>
public class HTMLContentHomepage
{
    public readonly string sceneIdentifier; // scene to load for homepage.
    public readonly string stepIdentifier; // step to load for homepage.

    public HTMLContentHomepage (JSONNode json)
    {
        sceneIdentifier = (string)json ["scene"];
        stepIdentifier = (string)json ["step"];
    }
}
