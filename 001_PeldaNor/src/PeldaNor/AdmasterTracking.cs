using System;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace PeldaNor
{
    public class AdmasterTracking : MonoBehaviour
    {
		public bool simulateChinaInEditor = true;

		private class CurrentMillis
		{
			static readonly DateTime Jan1St1970 = new DateTime
				(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			public static long Millis
			{
				get
				{
					return (long) ((DateTime.UtcNow - Jan1St1970).TotalMilliseconds);
				}
			}
		}

		public static string iOSActivationURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=138&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";
		public static string iOSLoginURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=138&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";
		public static string androidAppStoreActivationURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=137&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";
		public static string androidAppStoreLoginURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=137&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";
		public static string androidOtherActivationURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=137&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";
		public static string androidOtherLoginURL = "http://msg.cn.miaozhen.com/e/ae=1001488&n=137&ni=[IESID]&mo=[OS]&ns=[IP]&m0=[OUID]&m0a=[DUID]&m1=[AndroidID]&m1a=[AndroidID],&m2=[IMEI]&m4=[AAID]&m5=[IDFA]&m6=[MAC]&m6a=[MAC]&nn=[APP]&rt=2&o=";

		private IEnumerator Start()
		{
			DontDestroyOnLoad(gameObject);
			yield return new WaitForSeconds(2);

            if(!IsChina())
			{
				this.LogError("Admaster - Not in china");
				yield break;
			}

			var url = iOSActivationURL;
			var loginURL = iOSLoginURL;

			#if UNITY_ANDROID
			url = androidAppStoreActivationURL;
			loginURL = androidAppStoreLoginURL;
			#endif


			StartCoroutine(TrackWithURL(url));
			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
			{
				StartCoroutine(WaitAndTrackUserLogin(loginURL));
			}
		}

		private bool IsChina()
		{
			bool result = false;

			try
			{
				result = DeviceUtils.GetLanguageCode().StartsWith("zh") ||  FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID == "22406";
			}
			catch (Exception)
			{

			}
			
			return result;
		}

		IEnumerator WaitAndTrackUserLogin(string loginURL)
		{
			var wait = new WaitForSeconds(2.0f);
			while (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
			{
				yield return wait;
			}
			StartCoroutine(TrackWithURL(loginURL));
		}

		IEnumerator GetIpAdress()
		{
			var ipWWW = new WWW ("https://wtfismyip.com/json");
			while (!ipWWW.isDone)
			{
				yield return null;
			}

			if (string.IsNullOrEmpty (ipWWW.error))
			{
				var result = ipWWW.text;
				string ipAdress = null;

				try
				{
					ipAdress = SimpleJSON.JSON.Parse (result) ["YourFuckingIPAddress"];
				}
				catch (Exception e)
				{
					this.LogError("Failed to parse ip json with exception " + e);
				}

				yield return ipAdress;
			}
		}

        IEnumerator TrackWithURL (string url)
		{
			var getIpAdressEnumerator = GetIpAdress();
			while (getIpAdressEnumerator.MoveNext())
			{
				yield return null;
			}
			string ipAdress = (string) getIpAdressEnumerator.Current;
			if (string.IsNullOrEmpty (ipAdress))
			{
				ipAdress = "";
			}

			string idfa = this.idfa ();
			if (idfa == null)
			{
				idfa = "";
			}

			url = url.Replace ("[IDFA]", idfa);
			url = url.Replace ("[TS]", CurrentMillis.Millis.ToString());
			url = url.Replace("[IP]", ipAdress);
			url = url.Replace("[OS]", "0");

			url = url.Replace("[IMEI]", "");
			url = url.Replace("[AndroidID]", DeviceUtils.GetUDID());
			url = url.Replace("[APP]", "");
			url = url.Replace("[AAID]", "");
			url = url.Replace("[IESID]", "");
			url = url.Replace("[DUID]", DeviceUtils.GetUDID());
			url = url.Replace("[OUID]", "");
			url = url.Replace("[MAC]", "");
			Debug.Log("Admaster URL " + url);
            var finalURLWWW = new WWW(url);
            while (!finalURLWWW.isDone)
            {
                yield return null;
            }
            if (string.IsNullOrEmpty(finalURLWWW.error))
            {
                this.Log("Admaster response " + finalURLWWW.text);
            }
            else
            {
                Debug.LogError("Admaster error " + finalURLWWW.error);
            }

		}
		string idfa()
		{
			return DeviceUtils.GetIdentifierForAdvertising();
        }
    }
}
