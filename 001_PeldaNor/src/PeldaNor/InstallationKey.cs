/*
 * Parses a reply shaped {"result":{...}} into an installation id and secret key by cutting the
 * wrapper prefix and the final closing brace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [System.Serializable]
    public class InstallationKey 
    {

        public string installation_id;
        public string secret_key;

        public static InstallationKey CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<InstallationKey>(newString);
        }
    }
}
