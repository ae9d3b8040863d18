/*
 * Fills and shows a level info panel with a star count and a score.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FluxUnity;
using GarneLia;

namespace GarneLia
{
    public class LevelInfoPanelControl : MonoBehaviour
    {
        public List<GameObject> StarList;
        public Text HighscoreText;
        public void Open(int stars, int score)
        {
            // Always walks three stars, so StarList needs at least three; a value of 2 lights the
            // first two.
            for (int i = 0; i < 3; i++)
            {
                StarList[i].SetActive((i < stars));
            }

            this.HighscoreText.text = score.ToString();

            this.gameObject.SetActive(true);
        }
    }
}
