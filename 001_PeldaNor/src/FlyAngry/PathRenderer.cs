/*
 * A level-progress bar. Start turns itself off when LevelLength is 0; otherwise it registers with
 * the store and places CheckPointCount markers evenly along the fill bar. Update tracks the live
 * bird's z as a fraction of the level. Store events light the marker nearest the current
 * checkpoint, reset all markers on results, or move the bar back to the checkpoint on reload.
 * OnDestroy unregisters once.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class PathRenderer : FluxBaseRenderer
    {
        public GameObject CheckpointPrefab;
        public Scrollbar BarScroll;
        public Image FillBar;
        public Sprite ActivatedSprite;
        public Sprite DeActivatedSprite;
        private FlyAngryStore _Store;
        private bool _Uregistered;
        private Dictionary<int, Image> _CheckpointList;

        void Start()
        {
            _Store = FlyAngryStore.Instance;
            if (_Store.LevelParameters.LevelLength == 0)
            {
                gameObject.SetActive(false);
                return;
            }
            _Store.RegisterObserver(this);
            _CheckpointList = new Dictionary<int, Image>();
            // Markers split the level into count+1 gaps with none at either end, e.g. length 1000
            // and 3 checkpoints give 250, 500 and 750.
            float zInc = (float)_Store.LevelParameters.LevelLength / (_Store.LevelParameters.CheckPointCount + 1);
            float zt = 0;
            for (int i = 0; i < _Store.LevelParameters.CheckPointCount; i++)
            {
                zt += zInc;
                AddCheckPoint(zt);
            }
        }

        void Update()
        {
            if (_Store.CurrentBird != null && !_Store.CurrentBird.IsDead)
            {

                // A z past LevelLength gives a value above 1.
                float value = _Store.CurrentBird.transform.position.z / _Store.LevelParameters.LevelLength;
                BarScroll.value = value;
                FillBar.fillAmount = value;
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is CheckpointActivatedEvent)
            {
                ActivateCheckpoint((int)_Store.CurrentCheckpoint.z);
            }
            else if (refreshEvent is ShowResultEvent)
            {
                foreach (KeyValuePair<int, Image> image in _CheckpointList)
                {
                    image.Value.sprite = DeActivatedSprite;
                }
            }
            else if (refreshEvent is ReloadSlingshotEvent)
            {
                float value = _Store.CurrentCheckpoint.z / _Store.LevelParameters.LevelLength;
                BarScroll.value = value;
                FillBar.fillAmount = value;
            }
        }

        void AddCheckPoint(float z)
        {
            // The marker's x is its fraction of the level times the fill bar's width.
            float xPos = z / _Store.LevelParameters.LevelLength * FillBar.rectTransform.rect.width;
            RectTransform cpRt = Instantiate(CheckpointPrefab).GetComponent<RectTransform>();
            cpRt.transform.SetParent(FillBar.transform, false);
            cpRt.anchoredPosition = new Vector2(xPos, 0);
            Image img = cpRt.GetComponent<Image>();
            img.sprite = DeActivatedSprite;
            // Keys are truncated z values, and Dictionary.Add throws when two markers truncate to
            // the same key.
            _CheckpointList.Add((int)z, img);
        }

        void ActivateCheckpoint(int z)
        {
            // Finds the marker whose key is nearest to z; key stays 0 when there are no markers,
            // and then nothing is highlighted.
            int minDiffZ = int.MaxValue;
            int key = 0;
            foreach (KeyValuePair<int, Image> image in _CheckpointList)
            {
                int diff = Mathf.Abs(z - image.Key);
                if (diff < minDiffZ)
                {
                    key = image.Key;
                    minDiffZ = diff;
                }
            }
            if (key > 0)
            {
                _CheckpointList[key].sprite = ActivatedSprite;
            }
        }

        void OnDestroy()
        {
            // The flag keeps the store unregister to one call.
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
