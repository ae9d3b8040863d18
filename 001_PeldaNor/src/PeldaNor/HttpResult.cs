/*
 * Holds one HTTP response: the requested URL, the body, the status code, the retries made and the
 * headers.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace PeldaNor
{
    public class HttpResult
    {
        public string URL { get; set; }

        public string Body { get; set; }

        public int ResponseCode { get; set; }

        public int RetryCount { get; set; }

        public Dictionary<string, string> Headers { get; set; }
    }
}
