/*
 * Reveals a randomly chosen toy bonus in an animated box. GenerateAndShowBonus picks the bonus by
 * weight, fills in its localized text and image, then runs a timed sequence of sound and reveal.
 * Close plays the box's close animation and, after a delay, dispatches ToyBonusUsed and hides
 * everything. _Closing blocks Close until the reveal has finished, and blocks repeated closes
 * after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using FluxUnity;
using TMPro;
using System.Linq;
using System;

namespace FlyAngry
{
    public class ToyBonusHandler : MonoBehaviour
    {
        public GameObject Root;
        public SkinnedMeshRenderer BonusImageRenderer;
        public Animator BoxAnimator;
        public TextMeshPro BonuInfoText;
        public BonusListing BonusListing;
        public AudioClip BonusGained;
        public AudioClip FireWorks;

        private ToyBonusType _SelectedBonus;
        private bool _Closing;

        /// <summary>
        /// Returns early while already shown, so a second call cannot restart the reveal.
        /// </summary>
        public void GenerateAndShowBonus()
        {
            if(gameObject.activeSelf)
            {
                return;
            }

            ToyBonusWeightDictionary toyList = BonusListing.ToyInfoList;
            if(toyList == null)
            {
                Debug.LogError("It is null omg");
            }

            Debug.LogError("Showing bonus");

            // Raised here so Close is ignored until DelayedShow clears it about 2.5s later.
            _Closing = true;
            BoxAnimator.gameObject.SetActive(false);
            gameObject.SetActive(true);

            Root.SetActive(false);

            _SelectedBonus = SelectBonus();

            Debug.LogError("Selected: " + _SelectedBonus);

            if (!toyList.ContainsKey(_SelectedBonus))
            {
                Debug.LogError("ToyList does not contain " + _SelectedBonus);
            }
               
            BonuInfoText.text = FlyAngryConfigurationStore.Instance.GetLocalizationText(toyList[_SelectedBonus].TextID.ToString());
            if (toyList[_SelectedBonus].Image == null)
            {
                Debug.LogError("Img is null");
            }
            // The selected bonus's image becomes the main texture of the renderer's first
            // material.
            BonusImageRenderer.materials[0].mainTexture = toyList[_SelectedBonus].Image;
            
            StartCoroutine(DelayedShow());
        }

        /// <summary>
        /// Timeline: the gain sound plays immediately; the box appears at 0.5s; fireworks play at
        /// 1.5s; closing is allowed from 2.5s.
        /// </summary>
        IEnumerator DelayedShow()
        {
            AudioSource aSource = GetComponent<AudioSource>();
            aSource.clip = BonusGained;
            aSource.Play();
            yield return new WaitForSeconds(0.5f);
            Root.SetActive(true);
            BoxAnimator.gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
            aSource.clip = FireWorks;
            aSource.Play();
            yield return new WaitForSeconds(1f);
            _Closing = false;
        }

        /// <summary>
        /// Picks a bonus in proportion to its weight. Each entry claims the range from its running
        /// total up to the next one. For example, with A weight 1 and B weight 3 the sum is 4: a
        /// roll of 0 picks A, and rolls of 1 to 3 pick B. AddLockedBird is left out unless
        /// CanUseLockedBonus allows it.
        /// </summary>
        private ToyBonusType SelectBonus()
        {
            int weightSum = 0;
            List<KeyValuePair<ToyBonusType, int>> aList = new List<KeyValuePair<ToyBonusType, int>>();

            // Reads the singleton BonusListing, not the inspector field used for the displayed
            // text and image.
            ToyBonusWeightDictionary toyList = SingletonScriptableObject<BonusListing>.Instance.ToyInfoList;

            bool useLocked = CanUseLockedBonus();

            foreach (var aPair in toyList)
            {
                if (aPair.Key == ToyBonusType.AddLockedBird && useLocked == false)
                {
                    continue;
                }
                weightSum += aPair.Value.Weight;
                aList.Add(new KeyValuePair<ToyBonusType, int>(aPair.Key, aPair.Value.Weight));
            }

            int selectSum = 0;
            // The int overload excludes weightSum, so the roll is 0 to weightSum - 1.
            int randomValue = UnityEngine.Random.Range(0, weightSum);

            int i = 0;
            for (i = 0; i < aList.Count; i++)
            {
                selectSum += aList[i].Value;
                if (selectSum > randomValue)
                {
                    break;
                }
            }

            return aList[i].Key;
        }

        /// <summary>
        /// True as soon as any flier type has no stored data or an unlocked count of zero, meaning
        /// a bird is still left to grant.
        /// </summary>
        private bool CanUseLockedBonus()
        {
            FlyAngryConfigurationStore Store = FlyAngryConfigurationStore.Instance;
            var values = Enum.GetValues(typeof(FlierType)).Cast<FlierType>();
            foreach (var flierType in values)
            {
                FlierData fData = Store.PersistentData.GetFlierData(flierType);
                if (fData != null)
                {
                    if (fData.UnlockedCount == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The 1.1s delay lets the "close" animation play before the objects are hidden and the
        /// bonus is dispatched.
        /// </summary>
        public void Close()
        {
            if (_Closing)
            {
                return;
            }

            BoxAnimator.SetTrigger("close");

            _Closing = true;
            Invoke("DelayedClose", 1.1f);
        }

        private void DelayedClose()
        {
            ABDispatcher.Instance.Dispatch(new ToyBonusUsed() { BonusType = _SelectedBonus });
            Root.SetActive(false);
            gameObject.SetActive(false);
            BoxAnimator.gameObject.SetActive(false);
        }
    }
}
