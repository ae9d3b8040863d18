using UnityEngine;

namespace QuariRio
{
    /// <summary>
    /// Registers this object with a sheet so the sheet can hide or destroy it, and unregisters it
    /// when destroyed.
    /// </summary>
    public class PDSheetGameObject : MonoBehaviour
    {
        public PDSheet Target;
        private PDSheet _Sheet;

        private void Awake()
        {
            AddToSheet(Target);
        }

        private void Start()
        {
            // Retries at Start only when Awake found no PDSheetHolder, which
            // covers objects that wake before the holder's Start sets Instance.
            if (_Sheet == null)
            {
                AddToSheet(Target);
            }
        }

        private void OnDestroy()
        {
            RemoveFromSheet();
        }

        protected void AddToSheet(PDSheet pdSheet = null)
        {
            if (PDSheetHolder.Instance != null)
            {
                // A null target falls back to whichever sheet is current at registration time.
                _Sheet = pdSheet ?? PDSheetHolder.Instance.CurrentPdSheet;
                _Sheet.AddGameObject(gameObject);
            }
        }

        public void RemoveFromSheet()
        {
            if (_Sheet != null)
                _Sheet.RemoveGameObject(gameObject);
        }
    }
}
