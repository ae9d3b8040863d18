/*
 * Drives a test screen for the MessageBox dialogs and a few text and image helpers. Each Open or
 * Pick method first returns if a dialog is already active, so only one box is shown at a time,
 * then opens a dialog whose callback writes the chosen payload into CallbackText. m_Date and
 * m_CountryID carry the last picked date and country into the next picker. The date picker also
 * raises a screen lock through ShowScreenlock and releases it on confirm or cancel.
 */
using UnityEngine.UI;

using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;

using Random = UnityEngine.Random;

namespace PeldaNor
{
    public class MessageBoxTester : MonoBehaviour
    {
        public UnityEngine.UI.Text CallbackText;

        private UserManagerStore m_UMStore;
        private int m_CountryID;
        private DateTime m_Date;

        public string Code;

        public RawImage MyImage;
        public RawImage MyImageC;

        public Text MessageLabel;
        public InputField MyField;
        public InputField RegexField;

        void Start ()
        {
            DebugAG.EnableLogs();
            m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;

            // The int overload of Random.Range excludes its upper bound, so the month falls in
            // 1–11 and the day in 1–27, which is valid for every month.
            m_Date = new DateTime (1997, UnityEngine.Random.Range (1, 12), UnityEngine.Random.Range (1, 28));
            // -1 marks that no country has been picked yet; PickCountry replaces it with the first
            // country.
            m_CountryID = -1;

            RegexField.text =  @"ما الفرق بين الزرافة الصومالية و زرافة جنوب أفريقيا؟ اكتشف ذلك، ثم اختبر معلوماتك من خلال الإجابة على أسئلة الاختبار القصير!";
        }
        
        System.Globalization.CultureInfo GetCultureinfo(string code)
        {
            try
            {
                // First tries a culture named from the code repeated, e.g. "de" gives "de-de"; the
                // constructor throws for unknown names, and the catch falls through to a search.
                return new System.Globalization.CultureInfo(code + "-" + code);
            }
            catch (Exception )
            {
            }

            var cinfo = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
            
            foreach (var item in cinfo)
            {
                // Takes the first specific culture whose name contains the code anywhere, as a
                // substring; if none match, the current culture is returned.
                if (item.Name.Contains(code))
                {
                    return item;
                }
            }
            return System.Globalization.CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Wraps text at every 25 characters by word. total is the next break limit, raised by 25
        /// after each break. E.g. "one two three four five six seven" gives " one two three four
        /// five" (24 chars); "six" would reach 27 &gt; 25, so a newline is added, the limit becomes
        /// 50 and the rest follows: " one two three four five\nsix seven". Each word except those
        /// after a newline gets a leading space, the first word included. Text of 25 characters or
        /// fewer is returned unchanged.
        /// </summary>
        string ProcessText(string text)
        {
            int wrapLen = 25;
            if (text.Length > wrapLen)
            {
                int total = wrapLen;
                string[] lines = text.Split(' ');
                string newText = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    if (newText.Length+lines[i].Length > total)
                    {
                        newText += "\n";
                        total += wrapLen;
                    }
                    else
                    {
                        newText += " ";
                    }

                    newText += lines[i];
                }

                return newText;
            }

            return text;
        }

        public void OpenMessage()
        {

            TextHelper.SetText(MessageLabel, RegexField.text, false);

            // Reads back the font size that best fit chose for the text just set, logged at error
            // level.
            Debug.LogError("F: " + MessageLabel.cachedTextGenerator.fontSizeUsedForBestFit);
        }

        void SetTexture(Texture2D texture)
        {
            MyImage.texture = texture;
            Rect rect = MyImage.GetComponent<RectTransform>().rect;
            MyImage.uvRect = TextureHelper.CalcUVRect(rect, texture);

            var fit = MyImageC.GetComponent<AspectRatioFitter>();
            fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // The fitter keeps MyImageC at the texture's proportions inside its parent; e.g.
            // 1024×512 gives an aspect ratio of 2.
            fit.aspectRatio = (float) texture.width / (float) texture.height;

            MyImageC.texture = texture;
        }

        void SetSurpriseInfo(SurpriseInfo supInfo)
        {
            if (supInfo != null)
            {
                Debug.LogError("count: " + supInfo.AllItemList.Count);
            }
        }

        public void OpenYesnoMessage()
        {
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            UnitySingleton<MessageBox>.Instance.ShowMessageAsync("Stupidity detected", "You are about to do something really stupid, do you wish to continue?", true, payload =>
            {
                CallbackText.text = "the world ended cause you made something stupid, well done stupid!";
            });
        }

        public void OpenConfirmMessage()
        {
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            UnitySingleton<MessageBox>.Instance.ShowConfirmation("Cake warning", "The cake is password protected, to proceed and take a slice enter password", payload =>
            {
                CallbackText.text = "Slice of cake taken";
            });
        }



        public void OpenDatePicker()
        {
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            // The screen lock stays up until OnDateCallback or a cancel releases it.
            StartCoroutine(ShowScreenlock(true));

            UnitySingleton<MessageBox>.Instance.ShowDatePicker("Birthday", m_Date, DateTime.Now.Year, OnDateCallback, () => StartCoroutine(ShowScreenlock(false)));
        }

        void OnDateCallback(object payload)
        {
            CallbackText.text = ((DateTime)payload).ToString();
            m_Date = (DateTime)payload;

            StartCoroutine(ShowScreenlock(false));   
        }

        public void OpenSlider()
        {
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            UnitySingleton<MessageBox>.Instance.ShowSlider("Storage", 100, 1000, 300, true, "{0}MB", OnSliderCallback);
        }

        void OnSliderCallback(object payload)
        {
            CallbackText.text = ((float)payload).ToString();
        }

        public void PickCountry()
        {
            if (UnitySingleton<MessageBox>.Instance.Active || m_UMStore.CountryList == null)
            {
                return;
            }

            if (m_CountryID == -1)
            {
                // On the first pick the dialog starts on the store's first country; later picks
                // start on the last one chosen.
                m_CountryID = m_UMStore.FirstCountry.CountryID;
            }

            foreach (var item in m_UMStore.CountryList)
            {
                Debug.LogError(item.Name);
            }

            // The dialog title is looked up as localized text by key, not written inline.
            UnitySingleton<MessageBox>.Instance.ShowCountryPicker(UnitySingleton<MKLanguageManager>.Instance.GetTextValue("REGISTRATION_USER_INFO_SELECT_COUNTRY"), m_UMStore.CountryList, m_CountryID, OnCountryCallback);
        }

        void OnCountryCallback(object payload)
        {
            CallbackText.text = ((Country)payload).Name;
            // The picked id becomes the starting selection for the next PickCountry call.
            m_CountryID = ((Country)payload).CountryID;
        }

        public void PickGender()
        {
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            UnitySingleton<MessageBox>.Instance.ShowGenderPicker("Select your gender", Gender.NONE, OnGenderCallback);
        }

        void OnGenderCallback(object payload)
        {
            CallbackText.text = ((Gender)payload).ToString();
        }

        IEnumerator ShowScreenlock(bool isON)
        {
            // Releasing a lock when no ScreenlockHelper exists has nothing to undo, so the
            // coroutine ends without waiting.
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield break;
            }

            // Waits until the ScreenlockHelper instance is available, then toggles the lock on or
            // off.
            var step = MonoBehaviorExt.StartCoroutine<ScreenlockHelper>(this, AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return step.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
        }

        public string jsonText = "{\"result\": {\"lastUpdate\":1438938405, \"id\":\"12080686\", \"title\":\"Rocket Sprinklers - BL\", \"description\":\"\", \"image\":\"http://api.toyportal.example/img/sorpresario/0/0/12341089.png/1.0\", \"imageDetail\":\"http://api.toyportal.example/img/sorpresario/0/0/12341089.png/1.0_DETAIL\"} }";
    }
}
