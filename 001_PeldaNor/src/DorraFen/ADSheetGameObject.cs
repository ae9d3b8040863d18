/*
 * Registers its game object with a sheet, the serialized Target or else the store's current sheet,
 * and removes it again on destruction. _Sheet is set at most once; Start retries through the
 * current sheet when neither Target nor the earlier attempt gave one.
 */
using FluxUnity;
using UnityEngine;

namespace DorraFen
{
    public class ADSheetGameObject : MonoBehaviour
    {
        public ADSheet Target;
        private ADSheet _Sheet;
        private ADStore _Store;

        private void Awake()
        {
            AddToSheet(Target);
        }

        private void Start()
        {
            if (Target == null && _Sheet == null)
                AddToSheet(Target);
            _Store = FluxBaseMonoBehaviourStore<ADStore>.Instance;
        }

        private void OnDestroy()
        {
            RemoveFromSheet();
        }

        protected void AddToSheet(ADSheet sheet = null)
        {
            if (_Store == null)
                _Store = FluxBaseMonoBehaviourStore<ADStore>.Instance;
            if (_Sheet == null)
            {
                _Sheet = sheet ?? _Store.SheetHolder.CurrentSheet;
                if (_Sheet != null)
                    _Sheet.AddGameObject(gameObject);
            }
        }

        public void RemoveFromSheet()
        {
            if (_Sheet != null)
            {
                // _Sheet is kept after removal; repeated calls do nothing more because List.Remove
                // skips absent items.
                _Sheet.RemoveGameObject(gameObject);
            }
        }
    }
}
