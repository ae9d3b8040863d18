/*
 * Fills up to three TextMeshPro labels from the store's localization hub, using the app's language
 * code, and turns on right-to-left layout for Hebrew ("he"). Start reads the code and sets the
 * title, profession and fun-fact text. OnEnable later refreshes only the title, using the code
 * that Start stored. A missing key leaves that label's text unchanged.
 */
using UnityEngine;
using TMPro;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikLocalizedText : MonoBehaviour
    {
        [SerializeField, Header("Main Title")] string _MainTitleKey = "LANRIRIX_LOC_YOUCANBE";
        [SerializeField] TextMeshProUGUI _MainTitleText = default;

        /// <summary>
        /// Keys are looked up exactly as stored; this code does not replace the {ProfessionHere}
        /// part.
        /// </summary>
        [SerializeField, Space, Header("Profession")] string _ProfessionKey = "LANRIRIX_LOC_{ProfessionHere}_NAME";
        [SerializeField] TextMeshProUGUI _ProfessionText = default;

        [SerializeField, Space, Header("Fun Fact Content")] string _FunFactContentKey = "LANRIRIX_LOC_{ProfessionHere}_CONTENT";
        [SerializeField] TextMeshProUGUI _FunFactContentText = default;

        /// <summary>
        /// Starts as "en" and is overwritten only in Start, when the store and its hub exist;
        /// OnEnable reads this value.
        /// </summary>
        string _LanguageCode = "en";

        private void Start()
        {
            // Without a store instance or a localization hub, every label keeps its existing text
            // and the language stays "en".
            if (FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.InstanceExists && FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.LocHub != null)
            {
                _LanguageCode = FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.AppContextData.LanguageCode;

                Debug.LogError("Country code " + _LanguageCode);
   
                // Right-to-left is only ever switched on here, never off; OnEnable sets the
                // title's flag in both directions.
                if (_LanguageCode == "he")
                {
                    if (_MainTitleText != null)
                    {
                        _MainTitleText.isRightToLeftText = true;
                    }
                    if (_ProfessionText != null)
                    {
                        _ProfessionText.isRightToLeftText = true;
                    }
                    if (_FunFactContentText != null)
                    {
                        _FunFactContentText.isRightToLeftText = true;
                    }
                }

                // GetLocalization returns the "en" table for a code it does not hold.
                LocalizationData data = FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.LocHub.GetLocalization(_LanguageCode);
                string result = string.Empty;
                // A missing key and a missing label both leave the text as it was.
                if (data.TryGetValue(_MainTitleKey, out result) && _MainTitleText != null)
                {
                    _MainTitleText.text = result;
                }
                if (data.TryGetValue(_ProfessionKey, out result) && _ProfessionText != null)
                {
                    _ProfessionText.text = result;
                }
                if (data.TryGetValue(_FunFactContentKey, out result) && _FunFactContentText != null)
                {
                    _FunFactContentText.text = result;
                }
            }
        }
        

        /// <summary>
        /// In Unity the first OnEnable runs before Start, so on that call _LanguageCode is still
        /// "en"; later enables use the code Start stored.
        /// </summary>
        private void OnEnable()
        {
            
            if (_LanguageCode == "he")
            {
                _MainTitleText.isRightToLeftText = true;
            } else
            {
                _MainTitleText.isRightToLeftText = false;
            }

            LocalizationData data = FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.LocHub.GetLocalization(_LanguageCode);
            string result = string.Empty;
            if (data.TryGetValue(_MainTitleKey, out result) && _MainTitleText != null)
            {
                _MainTitleText.text = result;
            }
        }
    }
}
