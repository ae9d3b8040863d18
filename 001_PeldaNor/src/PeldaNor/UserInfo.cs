/*
 * Holds the data shapes that JsonUtility fills from server replies, together with their parsers.
 * Each CreateFromJSON expects a reply shaped {"result":{...}}: it deletes that prefix, drops the
 * last character (the wrapper's closing brace) and parses the rest. The results feed User:
 * UserInfo and UserSettings build or refresh a user, AvatarSettings drives the child list, and
 * UserNotifications sets whether notifications are allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [System.Serializable]
    public class UserInfo
    {
        public string email = "";
        public string firstname = "";
        public string lastname = "";
        public string gender = "";
        public int date_of_birth = -1;
        public string country = "";
        public string pincode = "";
        public string token = "";
        public string password = "";
        public UserSettings avatar_settings;
        public int childs_number;
        /// <summary>
        /// Copied into User.MaxChildTime when a user is created from this reply.
        /// </summary>
        public int maxchildtime;
        /// <summary>
        /// Copied into User.AllowNotifications by UpdateUser(UserInfo); the CreateUser factory does
        /// not read it.
        /// </summary>
        public bool allowNotif;

        /// <summary>
        /// Example: {"result":{"email":"a"}} becomes {"email":"a"}. Replace removes the prefix
        /// wherever it occurs, and an empty string makes Remove(-1) throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static UserInfo CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<UserInfo>(newString);
        }
    }

     [System.Serializable]
    public class UserSettings
    {
        /// <summary>
        /// User parses this id with int.Parse to get the UserID, so it must be a decimal integer
        /// string.
        /// </summary>
        public string id = "";
        public string one_eye_image = "";
        public string eye_closed_image = "";
        public string name = "";
        public string image = "";
        public string image_diary = "";
        
    }

    [System.Serializable]
    public class TermsCond
    {
        public string id;
        public string text;
        public string link;
        public bool mandatory;
        public bool accepted;
    }
    [System.Serializable]
    public class Terms
    {
        public List<TermsCond> terms_conds;
        /// <summary>
        /// Every parsed term gets accepted set to sms, which overwrites whatever the reply said.
        /// </summary>
        public static Terms CreateFromJSON(string jsonString, bool sms)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            Terms tempTerms = JsonUtility.FromJson<Terms>(newString);
            for (int i = 0; i < tempTerms.terms_conds.Count; i++)
            {
                tempTerms.terms_conds[i].accepted = sms;
            }
            return tempTerms;

        }
    }

    [System.Serializable]
    public class AvatarSettingItem
    {

        /// <summary>
        /// User.UpdateChildren parses this id with int.Parse and uses it as the child key.
        /// </summary>
        public string id = "";
        public string one_eye_image = "";
        public string eye_closed_image = "";
        public string name = "";
        public string image = "";
        public string image_diary = "";
        public string gender = "";
        public string date_of_birth = "";
        public string skin = "";
        public string type = "";
        public bool avatar_locked;
        public bool use_generics_settings = true;
        public bool isKinderino;
        public int stars;
        public List<string> unlocked_drawings;
        public List<int> unlocked_avatars;
        
    }

    [System.Serializable]
    public class DrawingID
    {
        public string drawing_id;
    }

    [System.Serializable]
    public class AvatarSettings
    {
        public List<AvatarSettingItem> avatars_settings;
        public static AvatarSettings CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            AvatarSettings temp = JsonUtility.FromJson<AvatarSettings>(newString);
            // An empty list is only logged and the object is still returned. UpdateChildren would
            // then treat every existing child as removed.
            if (temp.avatars_settings.Count == 0)
            {
                Debug.LogError("!!!CreateFromJSON: avatarSettings children is empty " + newString);
            }

            return temp;

        }

    }

    [System.Serializable]
    public class ContentSettings
    {
        public bool age_content_control_enabled;
        public List<object> contents_locked;
    }
    [System.Serializable]
    public class TimeRangePeriod
    {
        public string start_time;
        public string end_time;
    }
    [System.Serializable]
    public class TimeSettings
    {
        public int hours_per_day;
        public bool time_range;
        public TimeRangePeriod time_range_period;
    }

    [System.Serializable]
    public class UserParentalSettings
    {
        public ContentSettings content_settings;
        public TimeSettings time_settings;
        public bool show_physical_activity;
        public int physical_activity_repeat_time;
        public static UserParentalSettings CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<UserParentalSettings>(newString);

        }
    }
    [System.Serializable]
    public class UserNotifications
    {
        /// <summary>
        /// User.UpdateNotifications treats notifications as allowed if any of these four flags is
        /// true.
        /// </summary>
        public bool email_notification_enable;
        public bool mk_promotions;
        public bool mk_events;
        public bool mk_educational_contents;
        public static UserNotifications CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<UserNotifications>(newString);

        }
    }
}
