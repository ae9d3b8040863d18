/*
 * Launches the Bubblezor minigame with a randomly chosen surprise item, zero progress and a grey
 * family color. It also mirrors a slider's value into a text label.
 */
using System.Linq;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class BubbleGameSetup : MonoBehaviour
    {
        public Slider LevelSlider;
        public Text TextLevel;

        public void StartGame()
        {
            var itemList = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Values.ToList();
            // The integer overload of Random.Range excludes its upper bound, so the index always
            // falls inside the list. An empty list would make the indexing throw.
            var item = itemList[UnityEngine.Random.Range(0, itemList.Count)];
            var surpriseryGameParameters = new PlaySurpriseryGameParameters
            {
                SurpriseProgress = new SurpriseProgress(0),
                FamilyColor = Color.grey,
                SurpriseItem = item,
                MiniGameType = SurpriseryMiniGameType.Bubblezor
            };

            ContentManager.OpenSurpriseryMinigame(SurpriseryMiniGameType.Bubblezor, surpriseryGameParameters);
        }

        public void OnSliderChange(float value)
        {
            TextLevel.text = value.ToString();
        }
    }
}
