/*
 * Test component that sends a GET request through Unity's WWW class. RequestNonMK builds an
 * SvRandom request for the inspector URL, fills its headers and runs SendRequest as a coroutine.
 * SendRequest creates the WWW call and polls it each frame against a 10-second wall-clock timeout.
 * It then writes the body, response headers and a response code back into the request and yields
 * the request as its last value. Negative constants mark failures that have no HTTP status.
 */
using PeldaNor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WWWTester : MonoBehaviour
{

    #region Private Static Members

    private const int NETWORK_ERROR = -3;

    private const int NETWORK_TIMEDOUT = -2; //Default from UWR

    private const int NETWORK_INVALID_CODE = -1;

    private const int NETWORK_NULL = -4;

    private const int m_Timeout = 10;

    #endregion


    public string URL;

    private void Start()
    {
        ServiceManager manager = ServiceManager.Instance;
        Debug.Log(manager.LinkList.Count);
    }

    public void RequestNonMK()
    {
        SvRandom request = new SvRandom(URL);
        UpdateHeaders(request);
        this.StartCoroutine<SvRandom>(SendRequest(request));
    }

    private IEnumerator SendRequest(IServiceRequest request)
    {
        WWW www = null;
        try
        {
            // A body is sent only for POST with RawData; every other request goes out without one,
            // with headers when present.
            if (request.HttpMethod == HttpMethod.POST && request.RawData != null)
            {
                if (request.Headers != null)
                {
                    www = new WWW(request.URL, request.RawData, request.Headers);
                }
                else
                {
                    www = new WWW(request.URL, request.RawData);
                }
            }
            else
            {
                if (request.Headers != null)
                {
                    www = new WWW(request.URL, null, request.Headers);
                }
                else
                {
                    www = new WWW(request.URL);
                }
            }
        }
        catch
        {
            // A construction failure is logged and leaves www null, which the next check handles.
            Debug.LogError("Failed to create WWW (" + request.URL + ") + null headers: " + (request.Headers == null));
        }

        // A request whose WWW could not be created ends with code -1 and is yielded right away.
        if (www == null)
        {
            request.ResponseCode = NETWORK_INVALID_CODE;
            yield return request;
            yield break;
        }

        DateTime startTime = DateTime.Now;
        bool timeout = false;
        while (!www.isDone)
        {
            // Checked once per frame against DateTime.Now, so the timeout is measured in
            // wall-clock seconds and can overshoot by up to one frame.
            if (DateTime.Now - startTime > TimeSpan.FromSeconds(m_Timeout))
            {
                timeout = true;
                break;
            }
            yield return null;
        }

        int code = NETWORK_INVALID_CODE;

        if (timeout)
        {
            //Timedout
            request.ResponseCode = NETWORK_TIMEDOUT;
        }
        else if (string.IsNullOrEmpty(www.error))
        {
            if (www.responseHeaders != null)
            {
                foreach (KeyValuePair<string, string> pair in www.responseHeaders)
                {
                    Debug.Log("Header: " + pair.Key + " V: " + pair.Value);
                }
            }

            request.Body = www.text;
            request.ResponseHeaders = www.responseHeaders;
            // On success the assigned code is the local value, still -1.
            request.ResponseCode = code;
        }
        else
        {
            request.ResponseCode = NETWORK_ERROR;
            // Reads a status from the error text's first word: "404 Not Found" parses to 404,
            // while text that does not start with a number keeps NETWORK_ERROR (-3).
            string[] iSplit = www.error.Split(' ');
            if (iSplit != null)
            {
                int val;
                if (int.TryParse(iSplit[0], out val))
                {
                    request.ResponseCode = val;
                }
            }
            // Response headers are logged only when no numeric status could be read.
            if (request.ResponseCode == NETWORK_ERROR)
            {
                if (www.responseHeaders != null)
                {
                    foreach (KeyValuePair<string, string> pair in www.responseHeaders)
                    {
                        Debug.Log("!: Header: " + pair.Key + " V: " + pair.Value);
                    }
                }
            }
        }

        this.Log("[CODE]: " + request.ResponseCode + " URL: " + request.URL);

        yield return request;
    }

    /// <summary>
    /// Builds headers only when none exist: a new dictionary gets Content-Type application/json,
    /// plus X-Reply-Token unless TokenType is NONE.
    /// </summary>
    private void UpdateHeaders(IServiceRequest request)
    {
        if (request.Headers == null)
        {
            request.Headers = new Dictionary<string, string>();
            request.Headers.Add("Content-Type", "application/json");

            if (request.TokenType != TokenType.NONE)
            {
                request.Headers.Add("X-Reply-Token", "some token");
            }
        }
        else
        {
            if(request.TokenType != TokenType.NONE)
            {
                // The indexer is used on existing headers because Add would throw if X-Reply-Token
                // were already present.
                request.Headers["X-Reply-Token"] = "tokenzor";
            }
        }
    }

    /// <summary>
    /// GET request with no body and TokenType NONE, so UpdateHeaders adds only Content-Type; its
    /// URL is used as given.
    /// </summary>
    public class SvRandom : BaseServiceRequest
    {
        public SvRandom(string url)
        {
            ServiceState = ServiceState.WAITING;
            ServiceType = APIEndpoint.COUNTRY_LIST;
            TokenType = TokenType.NONE;
            HttpMethod = HttpMethod.GET;

            URL = url;

            RawData = null;
        }
    }

    public class SvCountryList : BaseServiceRequest
    {
        public SvCountryList(string locale)
        {
            ServiceState = ServiceState.WAITING;
            ServiceType = APIEndpoint.COUNTRY_LIST;
            TokenType = TokenType.NONE;
            HttpMethod = HttpMethod.GET;
            ServiceManager manager = ServiceManager.Instance;
            Debug.Log(manager.LinkList.Count);
            // The URL comes from the service manager's link list, keyed by the COUNTRY_LIST
            // endpoint.
            URL = manager.LinkList[ServiceType];
            RawData = null;
        }
    }

}
