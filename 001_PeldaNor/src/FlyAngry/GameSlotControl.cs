/*
 * Mirrors the current team in a row of in-game slot icons. Start rebuilds SlotImages from the
 * child hierarchy. Refresh then shows one portrait per team member, grays out the dead ones and
 * hides the slots beyond the team size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class GameSlotControl : MonoBehaviour
    {
        public List<Image> SlotImages;
        public Sprite LockedImage;
        public FlierPortraitDB PortraitDB;
        public Material GrayScaleMat;

        // Use this for initialization
        void Start()
        {
            // Replaces any list set in the inspector. Each child is expected to hold its Image on
            // its own first child.
            SlotImages = new List<Image>();
            for (int i = 0; i < transform.childCount; i++)
            {
                SlotImages.Add(transform.GetChild(i).GetChild(0).GetComponent<Image>());
            }
        }

        /// <summary>
        /// For example, with 4 slots and a team of 2, slots 0 and 1 get portraits and their parents
        /// are shown, while slots 2 and 3 are hidden.
        /// </summary>
        public void Refresh(List<FlierLife> TeamComposition)
        {
            for (int i = 0; i < SlotImages.Count; i++)
            {
                if (i < TeamComposition.Count)
                {
                    SlotImages[i].sprite = PortraitDB.FList[TeamComposition[i].Type].Portrait;

                    if (!TeamComposition[i].Alive)
                    {
                        SlotImages[i].material = GrayScaleMat;
                    }
                    else
                    {
                        SlotImages[i].material = null;
                    }

                    // Zero offsets stretch the icon to fill its parent's rect.
                    RectTransform rt = SlotImages[i].rectTransform;
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;
                    SlotImages[i].transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    SlotImages[i].transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }
}
