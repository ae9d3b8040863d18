/*
 * Flux store with ID 11 that chooses the UI language through MKLanguageManager. Initialize matches
 * the device language and country against the supported languages in three passes of decreasing
 * strictness, and falls back to English when nothing matches. Later, MK_USR_UPD_LOCALE actions
 * arriving through the MKDispatcher switch the language to match the user's new locale. In every
 * pass the first matching entry, in list order, wins.
 */
namespace PeldaNor
{
    public class LanguageStore : FluxUnity.FluxBaseStore<LanguageStore>
    {
        public override int FluxStoreID
        {
            get { return 11; }
        }

        public override FluxUnity.IFluxDispatcher Dispatcher
        {
            get { return FluxUnity.FluxDispatcher<MKDispatcher>.Instance; }
        }
        
        public override void Initialize()
        {
            RefreshLanguage();
        }
        
        private void RefreshLanguage()
        {
            string languageCode = DeviceUtils.GetLanguageCode();
            string countryCode = DeviceUtils.GetCountryCode();
            // For language "fr" and country "ca" this gives "fr-CA".
            string combinationCode = languageCode + "-" + countryCode.ToUpper();

            var supportedLanguages = MKLanguageManager.Instance.GetSupportedLanguages();

            string languageResult = null;
            for (int i = 0; i < supportedLanguages.Count; i++)
            {
                var language = supportedLanguages[i];
                // First pass: a case-insensitive match on the full language-country code.
                if (language.ToLower() == combinationCode.ToLower())
                {
                    MKLanguageManager.Instance.ChangeLanguage(language);
                    languageResult = language;
                    break;
                }
            }

            //If we don't find a matching language code, try to match just the language
            if (languageResult == null)
            {
                // Second pass: a case-insensitive match on the bare language code, such as "fr".
                for (int i = 0; i < supportedLanguages.Count; i++)
                {
                    var language = supportedLanguages[i];
                    if (language.ToLower() == languageCode.ToLower())
                    {
                        MKLanguageManager.Instance.ChangeLanguage(language);
                        languageResult = language;
                        break;
                    }
                }
            }
            
            //If we don't find a matching exact language code, try to find a matching starting language code
            if (languageResult == null)
            {
                // Third pass: the supported name starting with the lowercased language code, such
                // as "pt" matching "pt-BR". The supported name itself is not lowercased.
                for (int i = 0; i < supportedLanguages.Count; i++)
                {
                    var language = supportedLanguages[i];
                    if (language.StartsWith(languageCode.ToLower()))
                    {
                        MKLanguageManager.Instance.ChangeLanguage(language);
                        languageResult = language;
                        break;
                    }
                }
            }

            // Returns early, so the "Selected language" log below runs only after a match.
            if (languageResult == null)
            {
                // Default English
                this.Log("Device's language is not supported");
                MKLanguageManager.Instance.ChangeLanguage("en");
                return;
            }
            
            this.Log("Selected language is " + languageResult);
        }

        public override void OnDispatch(FluxUnity.IFluxAction action)
        {
            // Every other action type is ignored.
            if (action is MK_USR_UPD_LOCALE)
            {
                Locale newLocal = ((MK_USR_UPD_LOCALE)action).Locale;
                UpdateLanguageForLocale(newLocal);
            }
        }
        
        /// <summary>
        /// Tries an exact, case-sensitive match on locale.ToString(), then a prefix match on
        /// LanguageCode. If neither matches, the current language stays as it is, with no English
        /// fallback.
        /// </summary>
        private void UpdateLanguageForLocale(Locale locale)
        {
            var supportedLanguages = MKLanguageManager.Instance.GetSupportedLanguages();
            for (int i = 0; i < supportedLanguages.Count; i++)
            {
                var language = supportedLanguages[i];
                if (language == locale.ToString())
                {
                    MKLanguageManager.Instance.ChangeLanguage(language);
                    return;
                }
            }
            
            for (int i = 0; i < supportedLanguages.Count; i++)
            {
                var language = supportedLanguages[i];
                if (language.StartsWith(locale.LanguageCode))
                {
                    MKLanguageManager.Instance.ChangeLanguage(language);
                    return;
                }
            }
        }
    }
}
