/*
 * Fills a TextMeshPro label with the localized open-mouth prompt each time the object is enabled,
 * using the store's language code and localization hub.
 */
using FluxUnity;
using UnityEngine;
using TMPro;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikOpenMouthText : MonoBehaviour
    {

        [Header("Open Mouth")]
        [SerializeField]
        private string _OpenMouthKey = "LANRIRIX_LOC_OPENMOUTH";

        [SerializeField]
        private TextMeshProUGUI _OpenMouthText;

        [SerializeField]
        private TMP_FontAsset _OriginalFont;

        private void OnEnable()
        {
            // Without a store instance or hub, the label keeps its current text and direction.
            if (RalvovikStore.InstanceExists && RalvovikStore.Instance.LocHub != null)
            {
                string languageCode = RalvovikStore.Instance.AppContextData.LanguageCode;

                // Only the code "he" switches the label to right-to-left; every other code resets
                // it to left-to-right.
                if (languageCode == "he")
                {
                    _OpenMouthText.isRightToLeftText = true;
                }
                else
                {
                    _OpenMouthText.isRightToLeftText = false;
                }

                LocalizationData _LocalizationData = RalvovikStore.Instance.LocHub.GetLocalization(languageCode);
                string open = string.Empty;
                // A missing key leaves the label's existing text in place.
                if (_LocalizationData.TryGetValue(_OpenMouthKey, out open))
                {
                    if (_OpenMouthText != null)
                    {
                        _OpenMouthText.text = open;
                    }
                }
            }
        }
    }
}
