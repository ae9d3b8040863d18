/*
 * Fetches a raw payload, either from a URL through the cache manager or from a service request
 * through the service manager. It then parses the payload on a background thread with the given
 * parser and hands the filled parser to the finished callback. Each Fetch stores the parser and
 * callbacks in fields that the later callback reads, so those fields hold only the latest call's
 * values.
 */
using System;
using PeldaNor.Cache;
using UnityEngine;
using UnityEngine.Events;


namespace PeldaNor
{
    /// <summary>
    /// This class is used to get data from a URL , gets the raw data and then convert it into the desired type using a Parser
    /// You must pass an IParse instance that can parse the former returned string
    /// </summary>
    public class DataFetcher<T>
    {
        //Callbacks
        private UnityAction<IParse<T>> m_OnRunFinishedCallback;
        /// <summary>
        /// Only set by the service-request Fetch; the URL Fetch passes its failure callback
        /// straight to the cache manager instead.
        /// </summary>
        private UnityAction m_OnFailedCallback;

        IParse<T> m_Parser;

        public void Fetch(string url, IParse<T> parser, UnityAction<IParse<T>> OnRunFinishedCallback, MKExternal.FailureCallback cbFailure = null )
        {
            m_Parser = parser;
            m_OnRunFinishedCallback = OnRunFinishedCallback;

            UnitySingleton<CacheManager>.Instance.LoadResource(url, MKExternal.ResourceType.simpleString, WebCallback, cbFailure);
        }

        void WebCallback(System.UInt64 id, object resource)
        {
            CoroutineHelper.RunAsync(() => {
                    m_Parser.Parse(resource as string);
                    return m_Parser;
                }, m_OnRunFinishedCallback);
        }




        public void Fetch(IServiceRequest request, IParse<T> parser, UnityAction<IParse<T>> OnRunFinishedCallback, UnityAction OnFailedCallback = null)
        {
            m_Parser = parser;
            m_OnRunFinishedCallback = OnRunFinishedCallback;
            m_OnFailedCallback = OnFailedCallback;
            CoroutineHelper.Run<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(request), ServiceCallback);
        }

        void ServiceCallback(IServiceRequest result)
        {
            // A null result is only logged; code 200 parses the body, 481 reports to the finished
            // callback with a null parser, and any other code goes to the failure callback if one
            // was given, otherwise nothing is called.
            if (result == null)
            {
                Debug.LogWarning("Data fetcher " + ToString() + " was cancelled");
            }
            else if (result.ResponseCode == 200)
            {
                CoroutineHelper.RunAsync(()=>{
                    m_Parser.Parse(result.Body);
                    return m_Parser;
                }, m_OnRunFinishedCallback);
            }
            else if (result.ResponseCode == 481)
            {
                m_OnRunFinishedCallback(null);
            }
            else if (m_OnFailedCallback != null)
            {
                m_OnFailedCallback();
            }

        }
    }
}
