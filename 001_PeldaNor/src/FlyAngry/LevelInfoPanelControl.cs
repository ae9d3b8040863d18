/*
 * Fills a level info panel: each of the first three star objects shows only if its index is below
 * the star count, the high score is written, and the panel is activated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	public class LevelInfoPanelControl : MonoBehaviour
	{
		public List<GameObject> StarList;
		public Text HighscoreText;

		public void Open(int stars, int score)
		{
			for(int iter = 0; iter < 3; iter++)
            {
				StarList[iter].SetActive(iter < stars);
            }
			HighscoreText.text = score.ToString();
			this.gameObject.SetActive(true);
        }
	}
}
