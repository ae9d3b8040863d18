/*
 * Persistent receiver for deep link URLs that extracts a code from the utm_medium parameter or,
 * for qr links, from the last path segment. It stores the code and dispatches
 * MKReceivedDeepLinkCode. RetrieveCode consumes the stored code once, and SetCode lets other code
 * seed it.
 */
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    public class AppDeepLinkReceiver : MonoBehaviour
    {
        string _DeepLinkCode;
        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void OnDeepLinkReceived(string url)
        {
            // Started before the empty check, so the orientation correction runs even for an empty
            // URL.
            StartCoroutine(FixScreenOrientation());

            Debug.Log("Received deep link: " + url);
            if (string.IsNullOrEmpty(url)) return;
            var keywords = url.Split('&');
            string medium = string.Empty;
            foreach(var key in keywords)
            {
                if(key.Contains("utm_medium="))
                {
                    // If several pieces contain the marker, the last one wins;
                    // "a=1&utm_medium=qr42" gives "qr42".
                    medium = key.Replace("utm_medium=", "");
                }
            }

            if(string.IsNullOrEmpty(medium) && url.Contains("qr.example/"))
            {
                keywords = url.Split('/');
                if(keywords.Length>1)
                {
                    // "host/qr.example/abc" gives "abc", while a trailing slash leaves an empty
                    // segment and nothing is dispatched.
                    medium = keywords[keywords.Length - 1];
                }
            }
           
            
            if (!string.IsNullOrEmpty(medium))
            {
                _DeepLinkCode = medium;
                MKDispatcher.Instance.Dispatch(new MKReceivedDeepLinkCode() {
                    Code = medium
                });
            }
        }

        IEnumerator FixScreenOrientation()
        {
            var curScreenOrientation = Screen.orientation; 
            // The orientation is captured before the 0.25 s wait and then compared with
            // LandscapeLeft.
            yield return new WaitForSeconds(0.25f);

            if(curScreenOrientation != ScreenOrientation.LandscapeLeft)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

        }

        public string RetrieveCode()
        {
            // Reads then clears the code, so a second call returns an empty string.
            var temp = _DeepLinkCode;
            _DeepLinkCode = string.Empty;
            return temp;
        }

        public void SetCode(string code)
        {
            _DeepLinkCode = code;
        }
    }
}
