/*
 * Swaps TextMeshPro fonts to match the app's language once the store raises PlanetInitialize. The
 * font is looked up in _FontHub by language code and applied to every text in _TextToChange. For
 * Hebrew, the texts in _RightToLeft are also switched to right-to-left. The component registers
 * with PlanetStore in Start and unregisters at most once on destroy.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;

namespace Cynero.MK.Planet
{
    public class PlanetFontHandler : FluxBaseRenderer
    {
        [SerializeField] private TMPro.TextMeshProUGUI[] _TextToChange;
        [SerializeField] private MKTextMeshFontsDict _FontHub;
        [SerializeField] private TMPro.TextMeshProUGUI[] _RightToLeft;
        
        /// <summary>
        /// Guards against unregistering twice; the Instance null check covers a store already torn
        /// down.
        /// </summary>
        private bool _Unregistered;

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;
                if (PlanetStore.Instance != null)
                    PlanetStore.Instance.UnregisterObserver(this);
            }
        }

        private void Start()
        {
            PlanetStore.Instance.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetInitialize)
            {
                CheckSupportedLangague();
            }
        }

        private void CheckSupportedLangague()
        {
            // The lookup compares the code exactly, so its case must match the dictionary keys,
            // unlike the lowercased Hebrew check below.
            var font = _FontHub.Find(x => x.Key == PlanetStore.Instance.AppContextData.LanguageCode).Value;
            // With no font resolved, the method returns before either list is touched, so
            // right-to-left is not set either.
            if (font == null)
            {
                return;
            }
            
            foreach (var item in _TextToChange)
            {
                item.font = font;
            }

            // ToLower makes this match "he", "HE" or "He".
            if (PlanetStore.Instance.AppContextData.LanguageCode.ToLower() == "he")
            {
                foreach (var item in _RightToLeft)
                {
                    item.isRightToLeftText = true;
                }
            }
        }
    }
}
