/*
 * Reads a session id and app-rate request from a reply shaped {"result":{...}}: the prefix is cut
 * and the last character removed before JsonUtility fills the fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [System.Serializable]
    public class SessionKey
    {

        public string session_id;
        public string request_app_rate;

        public static SessionKey CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<SessionKey>(newString);
        }
    }
}
