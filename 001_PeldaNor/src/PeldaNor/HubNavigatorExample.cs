/*
 * Exposes parameterless public methods that forward to ContentManager to open hub destinations.
 * The simple ones call a static opener directly. The two content methods first ask ContentManager
 * for the content state, then open the content, update it before opening, or do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Example of how to call the API for openning
/// specific content with input. 
/// </summary>
namespace PeldaNor
{
    public class HubNavigatorExample : MonoBehaviour
    {
        bool _Clicked;

        public void OpenUser()
        {
            ContentManager.OpenUserSettings();
        }

        public void OpenSurprisery()
        {
            ContentManager.OpenSurprisery();
        }

        /// <summary>
        /// The choice is inverted: the surprise screen opens when no daily surprise is available,
        /// and the machine opens when one is.
        /// </summary>
        public void OpenSurpriseryOrMachine()
        {
            if(!SurpriseryStore.Instance.IsDailySurpriseAvailable())
            {
                ContentManager.OpenSurprisery();
            }
            else
            {
                ContentManager.OpenMachine();
            }
            
        }

        public void OpenCreator()
        {
            ContentManager.OpenCreator();
        }

        public void OpenKAM()
        {
        }

        public void OpenStoryPlayer()
        {
            // A fixed story URL and id are passed as the player parameters.
            ContentManager.OpenStoryPlayer(new StoryPlayerParams()
            {
                StoryURL = "https://data.example/safari/story.json",
                StoryID = "123"
            });
        }

        public void OpenStoryMaker()
        {
        }

        public void OpenAB()
        {
            // Returns immediately while _Clicked is set.
            if ( _Clicked )
                return;

            var result = ContentManager.Instance.GetState(ContentType.AngryBirds);
            Debug.LogError("Result: " + result);

            // Ready content opens at once. Missing or outdated local assets trigger UpdateContent,
            // whose success callback opens the content and whose failure callback only logs. Any
            // other state falls through with no action.
            if(result == ContentState.Ready)
            {
                ContentManager.OpenContent(ContentType.AngryBirds, null, null, null, null);
            }
            else if(result == ContentState.LocalContentMissing || result == ContentState.OutdatedAssetVersion)
            {
                ContentManager.Instance.UpdateContent(ContentType.AngryBirds, () =>
                {
                    Debug.LogError("Update successful");
                    ContentManager.OpenContent(ContentType.AngryBirds, null, null, null, null);
                },
                () =>
                {
                    Debug.LogError("Failed to update");
                });
            }
        }

        public void OpenPlanet()
        {
            var result = ContentManager.Instance.GetState(ContentType.Planet);
            Debug.LogError("Result: " + result);

            // Same state handling as OpenAB, applied to the planet content type.
            if(result == ContentState.Ready)
            {
                ContentManager.OpenContent(ContentType.Planet, null, null, null, null);
            }
            else if(result == ContentState.LocalContentMissing || result == ContentState.OutdatedAssetVersion)
            {
                ContentManager.Instance.UpdateContent(ContentType.Planet, () =>
                {
                    Debug.LogError("Update successful");
                    ContentManager.OpenContent(ContentType.Planet, null, null, null, null);
                },
                () =>
                {
                    Debug.LogError("Failed to update");
                });
            }
        }
    }

    }
