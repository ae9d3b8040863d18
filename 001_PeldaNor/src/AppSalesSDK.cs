/*
 * Bridges the game to a native Android class through AndroidJavaClass. Start stores this object in
 * the static Instance, keeps it across scene loads and starts the native side with AppKey; each
 * resume then sends a session hint, and the getters read strings back. On other platforms every
 * method returns early, so the getters give null there.
 */
using UnityEngine;

public class AppSalesSDK : MonoBehaviour
{

	public static AppSalesSDK Instance;
	private int AppKey = 1250;
	// Use this for initialization
	void Start ()
	{
		Instance = this;
		DontDestroyOnLoad (gameObject);
		StartAppsalesSDK ();
	}

	void Destroy ()
	{
		Instance = null;
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// Unity passes true when the app pauses and false when it resumes, so the hint is sent
		// only on resume.
		if (!pauseStatus) {
			HintSession ();
		}
	}

	void StartAppsalesSDK ()
	{
		if (Application.platform != RuntimePlatform.Android) {
			return;
		}
		// Each call opens a fresh class handle and disposes it through using, so no handle is kept
		// between calls.
		using (AndroidJavaClass agcs2 = new AndroidJavaClass ("com.cynero.agcs2.unity.AGCS2Unity")) {
			agcs2.CallStatic ("start", AppKey, "YOUR_PUSH_SENDER_ID");	//start AppSales SDK
		}
	}

	void HintSession ()
	{
		if (Application.platform != RuntimePlatform.Android) {
			return;
		}
		using (AndroidJavaClass agcs2 = new AndroidJavaClass ("com.cynero.agcs2.unity.AGCS2Unity")) {
			agcs2.CallStatic ("hintSession");	//hint Push session for AppSales SDK
		}
	}

	public string GetPushToken ()
	{
		if (Application.platform != RuntimePlatform.Android) {
			return null;
		}
		using (AndroidJavaClass agcs2 = new AndroidJavaClass ("com.cynero.agcs2.unity.AGCS2Unity")) {
			string token = agcs2.CallStatic<string> ("getPushToken");	//Get Push token from Appsales SDK
			return token;
		}
	}

	public string GetOpenUDID ()
	{
		if (Application.platform != RuntimePlatform.Android) {
			return null;
		}
		using (AndroidJavaClass agcs2 = new AndroidJavaClass ("com.cynero.agcs2.unity.AGCS2Unity")) {
			string openUDID = agcs2.CallStatic<string> ("getOpenUDID");	//Get openUDID from Appsales SDK
			return openUDID;
		}
	}
}
