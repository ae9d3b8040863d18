/*
 * Shows the about text in a Text field. The text is fetched once from a service and cached in a
 * static string, so later instances skip the request. On first use, Start runs LoadAbout.
 * LoadAbout locks the screen, requests the text for the current user's locale, unwraps the JSON,
 * stores and shows the text, then unlocks. On a non-200 reply, closing the message box unlocks the
 * screen. Both paths end with Reposition, which waits for layout so the text's height is known.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PeldaNor;

using System.Collections.Generic;
using System;


namespace PeldaNor
{
    public class AboutFetcher : MonoBehaviour
    {
        class JAboutText
        {
            public string text;
        }

        public Text AboutText;
        /// <summary>
        /// Static, so every AboutFetcher shares it for the life of the process; null or empty means
        /// the text is not loaded yet.
        /// </summary>
        private static string m_About;

        private void Start()
        {
            if (string.IsNullOrEmpty(m_About))
            {
                StartCoroutine(LoadAbout());
            }
            else
            {
                TextHelper.SetText(AboutText, m_About, false);
                StartCoroutine(Reposition());
            }

        }

        /// <summary>
        /// Waits until end of frame so the rect reflects the newly set text, then shifts the text
        /// by half its height: a 400-unit-tall text gets anchored y = -200.
        /// </summary>
        private IEnumerator Reposition()
        {
            yield return new WaitForEndOfFrame();
            RectTransform textTransform = AboutText.GetComponent<RectTransform>();
            Vector2 position = textTransform.anchoredPosition;
            position.y = textTransform.rect.height * -0.5f;
            textTransform.anchoredPosition = position;

        }

        private IEnumerator LoadAbout()
        {

            Coroutine<bool> routineUI = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return routineUI.coroutine;

            SvAbout service = new SvAbout(UserManagerStore.Instance.CurrentUser.Locale.ToString());
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(service));
            yield return routine.coroutine;

            if (routine.Value.ResponseCode == 200)
            {
                // The body is expected as {"result":{...}}. Removing this prefix here and the last
                // character below leaves the inner object: {"result":{"text":"Hi"}} becomes
                // {"text":"Hi"}.
                string json = routine.Value.Body.Trim().Replace("{\"result\":", "");
                JAboutText content = JsonUtility.FromJson<JAboutText>(json.Remove(json.Length - 1));
                m_About = content.text;
                TextHelper.SetText(AboutText, m_About, false);
                StartCoroutine(Reposition());
                AssetSingleton<ScreenlockHelper>.Instance.Toggle(false);
            }
            else
            {
                MessageBox.Instance.ShowMessageAsync(""
                    , "Network Error"
                    , false
                    , (object e) => StartCoroutine(ToggleScreenlock(false)));

            }
        }

        /// <summary>
        /// Turning the lock off returns false at once when no instance exists. Otherwise it waits
        /// for the instance, sets its state, moves it to z = 100 and yields true.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            Coroutine<ScreenlockHelper> routine = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return routine.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0F, 0F, 100F);
            yield return true;
        }
    }
}
