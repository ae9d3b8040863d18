/*
 * Shows one life icon per remaining life by observing the Arkanoid store. Icons are built when the
 * store reports its assets loaded, or in Start if the game has already started. Each new ball then
 * switches off the icons beyond the current life count. The observer registration made in Start is
 * removed on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using StoryPlayerFlux;

namespace StoryPlayer
{
    public class ArkanoidLifeRenderer : FluxBaseRenderer
    {

        public ArkanoidLifeImage HealthPrefab;

        public Recycler Recycler;

        private List<ArkanoidLifeImage> LifeList;

        private ArkanoidStore _Store;
        /// <summary>
        /// Guards OnDestroy so the observer is unregistered at most once.
        /// </summary>
        private bool _Uregistered = false;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            _Store.RegisterObserver(this);
            if (_Store.GameState >= ArkanoidState.STARTED)
            {
                LoadAssets();
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ArkanoidAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is ArkanoidAddNewBall)
            {
                UpdateLives();
            }
        }

        private void LoadAssets()
        {
            // With no lives, the whole strip is hidden and no icons are built.
            if (_Store.Lives <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            LifeList = new List<ArkanoidLifeImage>();
            for (int i = 0; i < _Store.Lives; i++)
            {
                ArkanoidLifeImage life = Recycler.Create(HealthPrefab) as ArkanoidLifeImage;
                life.transform.SetParent(transform, false);
                life.SetData(_Store.LifeOn, _Store.LifeOff, true);
                LifeList.Add(life);
            }
        }

        private void UpdateLives()
        {
            if (LifeList == null)
            {
                return;
            }

            int index = 0;
            // arrayPos is the 1-based position of each icon: with three icons and Lives at 2, the
            // first two stay on and the third turns off.
            int arrayPos = 1;
            while (index < LifeList.Count)
            {
                LifeList[index].Toggle(arrayPos <= _Store.Lives);
                index++;
                arrayPos++;
            }
        }

        private void OnDestroy()
        {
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
