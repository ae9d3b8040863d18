/*
 * Manages the launch area for the team. Initialize sorts the sling spawn points under
 * SlingSpawnRoot into regular slots, with at most numSlots active, and hidden special slots.
 * ActivateSpecialSlots can later append specials to the active list. Evaluate and the query
 * methods read IsSet on the active list to find free slots, decide whether play can start and list
 * the chosen fliers. The toy methods move and show a shared effect at a screen position.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;

namespace FlyAngry
{
    public class TeamArea : MonoBehaviour
    {
        public Transform SlingshotPosition;
        public Transform SelectionCamPos;
        public GameObject StartBase;

        public Transform SlingSpawnRoot;
        public List<SlingSpawnpoint> SlingSpawnList { get; private set; }

        public List<SlingSpawnpoint> SpecialSlingSpawnList { get; private set; }

        public float BirdScaleOverride = 1.0f;

        /// <summary>
        /// Walks children in hierarchy order, so with numSlots 3 and five regular points, the first
        /// three are activated and the rest are hidden. Children without a SlingSpawnpoint are
        /// skipped entirely.
        /// </summary>
        public void Initialize(int numSlots)
        {
            SlingSpawnList = new List<SlingSpawnpoint>();
            SpecialSlingSpawnList = new List<SlingSpawnpoint>();
            for(int i = 0; i < SlingSpawnRoot.childCount; i++)
            {
                SlingSpawnpoint sp = SlingSpawnRoot.GetChild(i).GetComponent<SlingSpawnpoint>();
                if (sp == null)
                {
                    continue;
                }
                if (sp.IsSpecial)
                {
                    SpecialSlingSpawnList.Add(sp);
                    sp.gameObject.SetActive(false);
                }
                else
                {
                    if (SlingSpawnList.Count < numSlots)
                    {
                        SlingSpawnList.Add(sp);
                        sp.gameObject.SetActive(true);
                        sp.Activate();
                    }
                    else
                    {
                        sp.gameObject.SetActive(false);
                        sp.gameObject.SetActive(false);
                    }
                }

                // Each point faces a target at its own height, 100 units back along z from this
                // area, so all points face the same direction.
                Vector3 lTarget = this.transform.position;
                lTarget.y = sp.transform.position.y;
                lTarget.z -= 100f;
                sp.transform.LookAt(lTarget);
            }
        }

        public void Reposition(Vector3 nPos, bool hideBase)
        {
            this.transform.position = nPos;
            StartBase.SetActive(!hideBase);
        }

        /// <summary>
        /// Returns -1 when the area has no special points. Otherwise it appends the first num
        /// specials to SlingSpawnList and returns the first unset index across the whole list, or
        /// -1 if every slot is set.
        /// </summary>
        public int ActivateSpecialSlots(int num)
        {
            if (SpecialSlingSpawnList.Count == 0)
            {
                return -1;
            }
            for(int i = 0; i < SpecialSlingSpawnList.Count; i++)
            {
                if (i < num)
                {
                    SlingSpawnpoint sp = SpecialSlingSpawnList[i];
                    SlingSpawnList.Add(sp);
                    sp.gameObject.SetActive(true);
                    sp.Activate();
                }
            }

            return GetNextEmptySlot();
        }

        public int GetNextEmptySlot()
        {
            for (int i = 0; i < SlingSpawnList.Count; i++)
            {
                if(!SlingSpawnList[i].IsSet)
                {
                    return i;
                }
            }

            return -1;
        }

        public bool CanPlay { get; private set; }

        public bool AllSlotsTaken { get; private set; }
        
        /// <summary>
        /// Must be called after slots change for CanPlay and AllSlotsTaken to be current. CanPlay
        /// means at least one slot is set; AllSlotsTaken means no slot is empty. An empty list
        /// gives false and true.
        /// </summary>
        public void Evaluate()
        {
            CanPlay = false;
            AllSlotsTaken = true;

            for (int i = 0; i < SlingSpawnList.Count; i++)
            {
                if(SlingSpawnList[i].IsSet)
                {
                    CanPlay = true;
                }
                else
                {
                    AllSlotsTaken = false;
                }
            }
        }

        /// <summary>
        /// Keeps slot order but skips empty slots, so the list can be shorter than SlingSpawnList.
        /// </summary>
        public List<FlierType> GetCurrentTeamSelectiom()
        {
            List<FlierType> cs = new List<FlierType>();

            for (int i = 0; i < SlingSpawnList.Count; i++)
            {
                if (SlingSpawnList[i].IsSet)
                {
                    cs.Add(SlingSpawnList[i].Flier.FlierType);
                }
            }

            return cs;
        }

        public void OnToyDetected(Vector2 pos)
        {
            ABDispatcher.Instance.Dispatch(new ToyDetected());
            RepositionHint(pos, false);
            FlyAngryStore.Instance.ToyFx.SetActive(true);
        }

        public void OnToyMove(Vector2 pos)
        {
            RepositionHint(pos, false);
        }

        /// <summary>
        /// Uses depth 5 from the main camera to turn the screen point into a world position.
        /// </summary>
        private void RepositionHint(Vector2 pos, bool instant = true)
        {
            Vector3 farPos = (Vector3)pos;
            farPos.z = 5f;
            FlyAngryStore.Instance.ToyFx.transform.position = Camera.main.ScreenToWorldPoint(farPos);
           
        }

        public void ToyRemoved()
        {
            FlyAngryStore.Instance.ToyFx.SetActive(false);
        }
    }
}
