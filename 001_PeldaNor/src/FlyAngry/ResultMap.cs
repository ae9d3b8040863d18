/*
 * Animates a results progress bar. Animate sets the handle portrait and starts a coroutine that
 * waits a frame and places cpCount checkpoint markers evenly along the fill bar. After a 1.5 s
 * pause, it advances progress until it reaches length. Each time progress passes the next
 * checkpoint position, the marker nearest that position switches to the activated sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	public class ResultMap : MonoBehaviour
	{
		public GameObject CheckpointPrefab;
		public Scrollbar BarScroll;
		public Image FillBar;
		public UnityEngine.Sprite ActivatedSprite;
		public UnityEngine.Sprite DeActivatedSprite;
		public Image ProgressHandleImage;
		public List<float> _CPPostions;

		private Dictionary<int, Image> _CheckpointList;

		void Start()
		{
			
		}

		public void Animate(float length, float levelLength, int cpCount, Sprite fPortrait)
		{
			_CheckpointList = new Dictionary<int, Image>();
			_CPPostions = new List<float>();
			ProgressHandleImage.sprite = fPortrait;
			StartCoroutine(Animate(length, levelLength, cpCount));
		}

		IEnumerator Animate(float length, float levelLength, int cpCount)
		{
			yield return new WaitForEndOfFrame();
			var cpMultiProgres = 0.0f;
			// Checkpoints split the level into cpCount + 1 equal parts. For example, levelLength
			// 100 with cpCount 3 gives a spacing of 25 and positions 25, 50 and 75.
			var cpSingleProgress = levelLength / (cpCount + 1);
			for (var iter = 0; iter < cpCount; iter++)
			{
				cpMultiProgres += cpSingleProgress;
				AddCheckPoint(cpMultiProgres, levelLength);
				this._CPPostions.Add(cpMultiProgres);
			}

			// Progress advances by a quarter of levelLength per second, so filling the whole level
			// takes 4 s.
			float step = (float)levelLength / 4.0f;
			yield return new WaitForSeconds(1.5f);
			var progress = 0.0f;
			var curCP = 0;
			do
			{
				// Progress is clamped to length so the loop can end on an exact match; the bar
				// shows progress as a fraction of the full levelLength.
				progress = Mathf.Clamp(progress + step * Time.deltaTime, 0, length);
				var fillAmount = progress / levelLength;
				BarScroll.value = fillAmount;
				FillBar.fillAmount = fillAmount;

				if (cpCount > 0 && curCP < cpCount &&
						this._CPPostions[curCP] < progress)
				{
					ActivateCheckpoint((int)this._CPPostions[curCP]);
					curCP++;
				}
				yield return new WaitForEndOfFrame();
			} while (progress != length);
		}

		void AddCheckPoint(float z, float levelLength)
		{
			var xMove = (z / levelLength) * FillBar.rectTransform.rect.width;
			var oN = UnityEngine.Object.Instantiate(CheckpointPrefab).GetComponent<RectTransform>();
			oN.transform.SetParent(FillBar.transform, false);
			oN.anchoredPosition = new Vector2(xMove, 0);
			var img = oN.GetComponent<Image>();
			img.sprite = DeActivatedSprite;
			// Markers are keyed by the integer part of their position, and ActivateCheckpoint
			// matches against these keys.
			this._CheckpointList.Add((int)z, img);
		}

		void ActivateCheckpoint(int z)
		{
			var minRange = int.MaxValue;
			int selectedCP = 0;
			foreach (KeyValuePair<int, Image> checkpoint in _CheckpointList)
			{
				var distance = Mathf.Abs(z - checkpoint.Key);
				if (distance < minRange)
				{
					selectedCP = checkpoint.Key;
					minRange = distance;
				}
			}

			// If the nearest key is 0, every marker is left unchanged.
			if (selectedCP > 0)
			{
				_CheckpointList[selectedCP].sprite = ActivatedSprite;
			}
		}
	}
}
