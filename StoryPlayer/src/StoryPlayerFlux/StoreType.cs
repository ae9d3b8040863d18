using UnityEngine;

#if UNITY_5 || UNITY_4_6

namespace StoryPlayerFlux
{
	/// <summary>
	/// Flag is used when the Store is Registered in the Dispatcher Manager (Integer Flag_)
	/// </summary>
	public enum StoreType
	{
		USERMANAGER_STORE = 0,
		APPCONFIG_STORE,
		ENVIRONMENT_STORE,
		CATALOG_STORE,
		NAVIGATION_STORE,
		SURPRISERY_STORE,
		PLANET_STORE,
		DOWNLOAD_STORE,
		LANGUAGE_STORE,
		CREATOR_STORE,
		BUBBLEZOR_STORE,
		WAKABUBBLE_STORE,
		ANALYTICS_STORE,
		ONBOARDING_STORE,
		AR_STORE,
		STORYPLAYER_STORE,
        LOG_STORE,
        MINIGAME_STORE
	}
}
#endif
