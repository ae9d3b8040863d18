/*
 * Lazily created singleton that loads the localization catalog through MKExternalInterface's
 * resource loader, parses its language names into SystemLanguage values, and keeps a key-to-text
 * map for one current language. Init chooses the current language first, falling back to the
 * catalog default when the request is unsupported, and only then fills the map, because AddContent
 * keeps just the translations for m_CurrentLanguage. The public ChangeLanguage reloads the catalog
 * and raises OnLanguageChanged. GetText reads the map. DestroyInstance empties the collections and
 * drops the instance so that CreateInstance can build a new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MKExternal;

namespace Forge.Unity.IxraDor
{
    public sealed class Service
    {
        private static Service m_Instance;

        #region Interfaces

        public static Service Instance { get { return m_Instance; } }

        public static bool IsInstantiated()
        {
            return m_Instance != null;
        }

        /// <summary>
        /// Does nothing when an instance already exists, so a later call cannot change its
        /// language; DestroyInstance has to come first.
        /// </summary>
        public static void CreateInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new Service();
            }
        }

        /// <summary>
        /// Same rule as above: a second call with a different language keeps the first instance and
        /// its language.
        /// </summary>
        public static void CreateInstance(SystemLanguage customSystemLanguage)
        {
            if (m_Instance == null)
            {
                m_Instance = new Service(customSystemLanguage);
            }
        }

        /// <summary>
        /// Clearing before dropping the reference also empties the list seen by any caller still
        /// holding SupportedLanguages from this instance.
        /// </summary>
        public static void DestroyInstance()
        {
            if (m_Instance != null)
            {
                m_Instance.m_SupportedLanguages.Clear();
                m_Instance.m_Content.Clear();
                m_Instance = null;
            }
        }

        /// <summary>
        /// Raised only by ChangeLanguage, after the current language has actually switched and, for
        /// the public overload, the content has been reloaded.
        /// </summary>
        public event Action OnLanguageChanged;

        public SystemLanguage CurrentLanguage { get { return m_CurrentLanguage; } }
        public SystemLanguage DefaultLanguage { get { return m_DefaultLanguage; } }
        /// <summary>
        /// Returns the same list object that Init fills, not a copy.
        /// </summary>
        public IList<SystemLanguage> SupportedLanguages { get { return m_SupportedLanguages; } }
        #endregion
        private SystemLanguage m_CurrentLanguage;
        private SystemLanguage m_DefaultLanguage;
        private IList<SystemLanguage> m_SupportedLanguages;
        private IDictionary<string, string> m_Content;

        #region Constructors
        private Service()
        {
            // Uses the device language reported by Application.systemLanguage.
            Init(Application.systemLanguage);
        }

        private Service(SystemLanguage systemLanguage)
        {
            Init(systemLanguage);
        }

        private void Init(SystemLanguage systemLanguage)
        {
            m_SupportedLanguages = new List<SystemLanguage>();
            m_Content = new Dictionary<string, string>();

            // If the "Catalog" resource is missing or not a TextAsset, the error is logged and the
            // service keeps empty collections, so GetText returns string.Empty for every key.
            var json = MKExternalInterface.Instance.LoadResource.Invoke("Catalog");
            TextAsset jsonContent = json as TextAsset;
            if (jsonContent == null)
            {
                Debug.LogError("Could not load the Localization File.");
                return;
            }

            Catalog catalog = JsonUtility.FromJson<Catalog>(jsonContent.text);
            // The TextAsset is unloaded as soon as its text has been parsed.
            Resources.UnloadAsset(jsonContent);

            try
            {
                // Enum.Parse throws on null or on a name that is not a SystemLanguage member; the
                // catch logs it and ends Init with no languages or content.
                m_DefaultLanguage = ParseLanguage(catalog.DefaultLanguage);
            }
            catch (Exception e)
            {
                LogErrorAndException("The Localization File does not contain a valid Default Language.", e);
                return;
            }


            try
            {
                // One bad name stops both the loop and Init: languages parsed before it stay in
                // the list, but no content is loaded.
                foreach (string language in catalog.SupportedLanguages)
                {
                    m_SupportedLanguages.Add(ParseLanguage(language));
                }
            }
            catch (Exception e)
            {
                LogErrorAndException("The Localization File does not contain a valid Supported Language.", e);
                return;
            }

            // The language must be set before AddContent, which filters by m_CurrentLanguage;
            // false skips a reload because the catalog is already parsed. Example: with supported
            // {English, Italian}, default English and a French device, the request is logged as
            // unsupported and English is set.
            ChangeLanguage(systemLanguage, false);
            AddContent(catalog);
        }

        private SystemLanguage ParseLanguage(string stringLanguage)
        {
            // Enum.Parse matches member names case-sensitively and also accepts numeric strings.
            return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), stringLanguage);
        }

        private void LogErrorAndException(string error, Exception e)
        {
            Debug.LogError(error);
            Debug.LogError(string.Format("{0}\n{1}", e.Message, e.StackTrace));
        }
        #endregion

        #region Utility
        private void UpdateContent()
        {
            var json = MKExternalInterface.Instance.LoadResource.Invoke("Catalog");
            TextAsset jsonContent = json as TextAsset;
            if (jsonContent == null)
            {
                Debug.LogError("Could not load the Localization File.");
                return;
            }
            // The map is cleared only after the resource loads, so a failed reload keeps the
            // previous texts.
            m_Content.Clear();

            Catalog catalog = JsonUtility.FromJson<Catalog>(jsonContent.text);
            AddContent(catalog);
            Resources.UnloadAsset(jsonContent);
        }

        private void AddContent(Catalog catalog)
        {
            // For each entry the pairs are scanned in order until one matches the current
            // language. The condition value == null stops the scan after that first match, because
            // a null or empty text is stored as string.Empty rather than left null.
            foreach (Entry entry in catalog.Entries)
            {
                string value = null;

                for (int i = 0; value == null && i < entry.Localization.Length; ++i)
                {
                    LanguageValuePair languageValuePair = entry.Localization[i];
                    try
                    {
                        if (ParseLanguage(languageValuePair.Language) == m_CurrentLanguage)
                        {
                            // A key already present comes from an earlier entry with the same
                            // TextKey; after the warning, the later entry's text overwrites it.
                            if (m_Content.ContainsKey(entry.TextKey))
                            {
                                Debug.LogWarning(string.Format("In the Localization File have been found multiple instances of the Key [{0}].", entry.TextKey));
                            }

                            value = languageValuePair.Value;
                            if (string.IsNullOrEmpty(value))
                            {
                                value = string.Empty;
                                Debug.LogWarning(string.Format("Key [{1}] has an empty localization for Language [{0}].", m_CurrentLanguage, entry.TextKey));
                            }

                            m_Content[entry.TextKey] = value;
                        }
                    }
                    catch (Exception e)
                    {
                        // A pair whose language does not parse is logged and skipped, and the scan
                        // goes on with the entry's next pair.
                        string message = string.Format("Key [{0}] has an invalid Language [{1}].", entry.TextKey, languageValuePair.Language);
                        LogErrorAndException(message, e);
                    }
                }
            }
        }

        private void ChangeLanguage(SystemLanguage language, bool updateContent)
        {
            // m_CurrentLanguage starts at the enum's default value, so a first request equal to it
            // also returns here without a change.
            if (m_CurrentLanguage == language) return;

            if (m_SupportedLanguages.Contains(language))
            {
                m_CurrentLanguage = language;
                Debug.Log(string.Format("Language [{0}] set.", m_CurrentLanguage));
            }
            else
            {
                Debug.Log(string.Format("Language [{0}] not supported.", language));
                // A switch happens only when the request is supported, or when the default is not
                // yet current. With English as default and already current, an unsupported German
                // request changes nothing and fires no event; with Italian current, the same
                // request falls back to English.
                if (m_CurrentLanguage != m_DefaultLanguage)
                {
                    m_CurrentLanguage = m_DefaultLanguage;
                    Debug.Log(string.Format("Default Language [{0}] set.", m_CurrentLanguage));
                }
                else return;
            }

            if (updateContent) UpdateContent();
            if (OnLanguageChanged != null) OnLanguageChanged();
        }

        public void ChangeLanguage(SystemLanguage language)
        {
            ChangeLanguage(language, true);
        }

        public string GetText(string key)
        {
            // The null check comes first because Dictionary.ContainsKey throws on a null key; a
            // missing key logs a warning and returns string.Empty, never null.
            if (key == null || !m_Content.ContainsKey(key))
            {
                Debug.LogWarning(string.Format("Key [{0}] not found inside the catalog.", key));
                return string.Empty;
            }
            else
            {
                return m_Content[key];
            }
        }
        #endregion
    }
}
