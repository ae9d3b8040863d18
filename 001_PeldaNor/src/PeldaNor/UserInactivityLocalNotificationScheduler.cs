/*
 * Schedules one local notification that fires a set number of days after launch, replacing the
 * previous one, so a user who does not return is reminded. Start waits for the language manager,
 * looks up the localized title and body with English as a fallback, unescapes the body, and on
 * Android below API level 23 strips surrogate characters. On Android it then cancels the
 * notification with the fixed id and schedules a new one.
 */
using UnityEngine;
using System.Collections;

using System.Text.RegularExpressions;

namespace PeldaNor
{
    public class UserInactivityLocalNotificationScheduler : MonoBehaviour
    {
        /// <summary>
        /// Key of the localized notification body; the title key works the same way.
        /// </summary>
        public string InactivityNotificationBodyKey;

        public string InactivityNotificationTitleKey;

        /// <summary>
        /// Delay before the notification fires, in days.
        /// </summary>
        public int InactivityDays;
        // The Android ID is used to update the notification on subsequent openings.
        public int NotificationAndroidId = 123321;

        /// <summary>
        /// Reads android.os.Build.VERSION.SDK_INT through JNI; on any other platform it returns
        /// false without touching Java.
        /// </summary>
        private bool IsAndroidOlderThanMarshmallow()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                
                using (AndroidJavaClass buildVersionClass = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    int sdkVersion = buildVersionClass.GetStatic<int>("SDK_INT");
                    Debug.LogError("sdkVersion "+ sdkVersion);
                    if (sdkVersion < 23)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }
        private IEnumerator Start()
        {
            // The text lookups below need the language manager instance, so this polls once per
            // frame until it exists.
            while(!UnitySingleton<MKLanguageManager>.HasInstance)
            {
                yield return null;
            }
            string notifBody = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(InactivityNotificationBodyKey);
            // An empty lookup in the current language falls back to the English text.
            if(string.IsNullOrEmpty(notifBody))
            {
                notifBody = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(InactivityNotificationBodyKey, "en");
            }

            string notifTitle = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(InactivityNotificationTitleKey);
            if (string.IsNullOrEmpty(notifTitle))
            {
                notifTitle = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(InactivityNotificationTitleKey, "en");
            }

            // Unescape the body string
            notifBody = TextHelper.Unescape(notifBody);

			if (IsAndroidOlderThanMarshmallow())
            {
                // \p{Cs} matches UTF-16 surrogate code units, so characters outside the Basic
                // Multilingual Plane, such as many emoji, are removed from the body.
                notifBody = Regex.Replace(notifBody, @"\p{Cs}", "");
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                CancelInactivityLocalNotificationForIOS();
                ScheduleInactivityLocalNotificationForIOS(notifBody, InactivityDays);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                CancelInactivityLocalNotificationForAndroid();
                // A frame passes between cancelling and scheduling with the same id.
                yield return null;
                ScheduleInactivityLocalNotificationForAndroid(notifTitle, notifBody, InactivityDays);
            }
        }

        private void CancelInactivityLocalNotificationForIOS()
        {
        }

        private void CancelInactivityLocalNotificationForAndroid()
        {
            AndroidLocalNotification.CancelNotification(NotificationAndroidId);
        }

        private void ScheduleInactivityLocalNotificationForIOS(string notificationBody, int InactivityDays)
        {
        }

        private void ScheduleInactivityLocalNotificationForAndroid(string notificationTitle, string notificationBody, int InactivityDays)
        {
            // The cast to long comes before the multiplication, so the delay in seconds is
            // computed in 64 bits: 3 days gives 3 * 86400 = 259200 seconds.
            AndroidLocalNotification.SendNotification(NotificationAndroidId, (long)InactivityDays * 24 * 60 * 60,
                notificationTitle,
                notificationBody,
                new Color32(35, 160, 210, 0xff),
                true,
                false, //make this option false since its schedule another one next time the user is inactive for X day
                true,
                "",
                "notif_small_icon",
                AndroidLocalNotification.NotificationExecuteMode.Inexact
                );
        }
    }
}
