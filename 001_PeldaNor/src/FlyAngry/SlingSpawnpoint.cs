using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FlyAngry
{
    [System.Serializable]
    public class SlingSpawnpointEvent : UnityEvent<SlingSpawnpoint>
    {
    }

    /// <summary>
    /// One bird slot beside the slingshot. It holds at most one flier, parented on the slot, and
    /// reports clicks through OnClickEvent. Special slots only open with a toy bonus.
    /// </summary>
    public class SlingSpawnpoint : MonoBehaviour, IPointerClickHandler
    {
        public bool IsSpecial;

        public SlingSpawnpointEvent OnClickEvent = new SlingSpawnpointEvent();

        public BaseFlier Flier { get; private set; }

        public bool IsSet { get { return Flier != null; } }

        /// <summary>
        /// Opens the slot to clicks.
        /// </summary>
        public void Activate()
        {
            Collider c = GetComponent<Collider>();
            if (c != null)
            {
                c.enabled = true;
            }
        }

        /// <summary>
        /// Takes a pooled flier of the type from the prefab listing.
        /// </summary>
        public void SetFlier(FlierType fType)
        {
            GameObject go = FlyAngryStore.Instance.MainPool.Spawn(PrefabListing.Instance.BirdList[fType]);
            SetFlier(go.GetComponent<BaseFlier>());
        }

        public void SetFlier(BaseFlier flier)
        {
            Flier = flier;
            if (flier == null)
            {
                return;
            }

            flier.transform.SetParent(transform, false);
            flier.transform.localPosition = Vector3.zero;
            flier.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Puts another flier in the slot in place of the one it held, which the caller has taken;
        /// the flier goes back to idle.
        /// </summary>
        public void OverrideFlier(BaseFlier flier)
        {
            SetFlier(flier);
            flier.SetIdle();
        }

        /// <summary>
        /// Hands the flier over to the slingshot and leaves the slot empty.
        /// </summary>
        public BaseFlier GetFlier()
        {
            BaseFlier flier = Flier;
            Flier = null;
            return flier;
        }

        /// <summary>
        /// Empties the slot and returns its flier to the pool.
        /// </summary>
        public void ClearFlier()
        {
            if (Flier != null)
            {
                FlyAngryStore.Instance.MainPool.Despawn(Flier.gameObject);
            }
            Flier = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickEvent.Invoke(this);
        }
    }
}
