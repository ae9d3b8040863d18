/*
 * Animates an end-of-level map. Checkpoints are spaced evenly along a fill bar, then a progress
 * handle travels to the distance reached and lights each checkpoint it passes. The public Animate
 * resets the lists, sets the portrait and starts the coroutine, which does both the layout and the
 * fill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace GarneLia
{

    public class ResultMap : MonoBehaviour
    {
        public GameObject CheckpointPrefab;
        
        public Scrollbar BarScroll;
        public Image FillBar;
        public Sprite ActivatedSprite;
        public Sprite DeActivatedSprite;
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


            this.ProgressHandleImage.sprite = fPortrait;
            
            StartCoroutine(Animate(length, levelLength, cpCount));
        }

        IEnumerator Animate(float length, float levelLength, int cpCount)
        {
            //wait end of frame
            yield return new WaitForEndOfFrame();
            // Checkpoints split the level into cpCount + 1 equal parts, so levelLength 1000 with 3
            // checkpoints gives 250, 500 and 750.
            float pos = 0f; float dist = levelLength / (cpCount + 1);
            //cp process
            for(int i = 0; i < cpCount; ++i)
            {
                pos += dist;
                AddCheckPoint(pos, levelLength);
                _CPPostions.Add(pos);
            }

            // Progress advances a quarter of the level per second, so a full level fills in four
            // seconds. The clamp makes it stop exactly at length.
            float step = (float)levelLength / 4.0f;
            yield return new WaitForSeconds(1.5f);
            float progress = 0f;
            int curCP = 0;
            do
            {
                progress = Mathf.Clamp(progress + step * Time.deltaTime, 0, length);
                var songProgress = progress / levelLength;
                BarScroll.value = songProgress;
                FillBar.fillAmount = songProgress;

                // At most one checkpoint is lit per frame, in order, once progress passes its
                // position.
                if(cpCount > 0 && curCP < cpCount && _CPPostions[curCP] < progress)
                {
                    ActivateCheckpoint((int)_CPPostions[curCP]);
                    curCP++;
                }

                yield return new WaitForEndOfFrame();
            }
            while (progress != length);   
        }

        void AddCheckPoint(float z, float levelLength)
        {
            // Maps level distance to bar pixels, for example z 250 of 1000 on a 400-wide bar lands
            // at x 100.
            float pos = z / levelLength * (FillBar.rectTransform.rect.width);
        
            GameObject go = Instantiate(CheckpointPrefab);
            RectTransform rect = go.GetComponent<RectTransform>();
            
            rect.transform.SetParent(FillBar.transform, false);                    
            rect.anchoredPosition = new Vector2(pos, 0);

            Image img = rect.GetComponent<Image>();
            img.sprite = DeActivatedSprite;

            // Keyed by the distance truncated to an integer, the same form that ActivateCheckpoint
            // receives.
            _CheckpointList.Add((int)z, img);
        }
        /// <summary>
        /// Lights the checkpoint whose key is nearest to z. When the nearest key is 0, nothing
        /// changes.
        /// </summary>
        void ActivateCheckpoint(int z)
        {
            int mindist = int.MaxValue; int idx = 0;
            foreach (var kvp in _CheckpointList)
            {
                int tmpdist = Mathf.Abs(z - kvp.Key);
                if (tmpdist < mindist)
                {
                    idx = kvp.Key;
                    mindist = tmpdist;
                }
            }

            if (idx > 0)
            {
                _CheckpointList[idx].sprite = ActivatedSprite;
            }
        }
    }
}
