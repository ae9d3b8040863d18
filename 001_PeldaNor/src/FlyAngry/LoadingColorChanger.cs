/*
 * Tints the loading image with a color picked at random once and held in a static index, so every
 * later loading screen reuses it. It also rotates the loading text by 90 degrees in
 * landscape-left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	public class LoadingColorChanger : MonoBehaviour
	{
		/// <summary>
		/// -1 marks that no color has been picked yet; the value lives for the whole run, not per
		/// instance.
		/// </summary>
		private static int _IDX = -1;
		public List<Color> ColorList;
		public Text LoadingText;

		// Use this for initialization
		void Start()
		{
			if (_IDX == -1)
			{
				_IDX = Random.Range(0, ColorList.Count);
			}

			if (ColorList != null && ColorList.Count > 0)
			{
				GetComponent<Image>().color = ColorList[_IDX];
			}
		}

		void OnEnable()
        {
            if(Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                LoadingText.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 90);
            }
            else
            {
                LoadingText.gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, 0);
            }
        }
	}
}
