/*
 * Shared enumerations for the Flux layer: the store identifiers used to look stores up, render and
 * collection states per screen, process and sync outcomes, and the action type passed when
 * building a FluxAction.
 */
using System;

namespace Flux
{
	/// <summary>
	/// Keys for the IFluxDispatcher indexer and GetStore. Values run from 0 to 16 in declaration
	/// order, so reordering members changes the number behind each name.
	/// </summary>
	public enum StoreType {
		USERMANAGER_STORE,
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
		MINIGAME_STORE,
	}

	/// <summary>
	/// None is the eleventh member, with value 10 rather than zero, so
	/// default(UserManagerRenderState) is Login, not None.
	/// </summary>
	public enum UserManagerRenderState {
		Login,
		Register,
		Synch,
		AvatarEdit,
		ChildAvatarEdit,
		AvatarList,
		Settings,
		About,
		ChildSettings,
		CatalogAvatarEdit,
		None,
		/// <summary>
		/// Alias: Sync and Synch are both 2, so either spelling compares equal, and ToString may
		/// print either name.
		/// </summary>
		Sync = Synch
	}

	public enum PlanetRenderState {
		PLANET,
		DETAIL,
		QUIZ,
	}

	/// <summary>
	/// None and Inactive share the value 0 with OK, so they cannot be told apart, and a switch that
	/// lists two of them as separate cases will not compile.
	/// </summary>
	public enum SectionStatus {
		OK,
		Changed,
		Confirmation,
		None = OK,
		Inactive = OK
	}

	public enum ProcessState {
		Loading,
		Success,
		Failed
	}

	/// <summary>
	/// As in ProcessState, the zero value is Loading, so an unset field reads as a load still in
	/// progress.
	/// </summary>
	public enum SyncResult {
		Loading, OK, Failed
	}

	/// <summary>
	/// Members take implicit consecutive values, for example TRANSITIONSCENE_LOADED is 0 and
	/// PLANET_OPEN is 1. Inserting a member mid-list shifts every later value, which matters
	/// wherever these are stored or compared as integers.
	/// </summary>
	public enum FluxActionType {
		TRANSITIONSCENE_LOADED,

		PLANET_OPEN,
		PLANET_OPEN_DETAIL,
		PLANET_OPEN_QUIZ,
		PLANET_COMPLETE_QUIZ,

		NEW_CATALOG_FETCHED_FROM_SERVER,
		FAILED_FETCH_CATALOG_FROM_SERVER,
		OPEN_CATALOG_SECTION,
		OPEN_CATALOG_ITEM,
		OPEN_CATALOG_ITEM_CONTENT_PLAY_LIST,
		OPEN_PLANET,
		OPEN_SURPRISERY,
		OPEN_MACHINE,
		OPEN_SETTINGS,
		OPEN_CREATOR,
		OPEN_REGISTER,
		RETURN_TO_PREVIOUS_CATALOG_SECTION,
		OPEN_CATALOG,
		DOWNLOAD_CATALOG_ITEM,
		DOWNLOAD_AND_OPEN_CATALOG_ITEM,
		CANCEL_DOWNLOAD_ITEM,

		FLUSH_DB,

		ISLAND_FOCUS_CHANGE,

		END_SECTION_DRAG,

		// Surprisery
		// Events
		SUP_OPEN_COLLECTION,
		SUP_SELECT_FAMILY,
		SUP_VIEW_ITEM,
		SUP_CLOSE_ITEM,
		SUP_OPEN_QRREADER,
		SUP_UNLOCK_ITEM,
		SUP_PROCESS_QR,
		SUP_UPDATE_SUPS,
		SUP_DAILY_UPDT,

		USR_SYNC_DATA,

		// UserManager events
		// Open... events
		USR_VIEW_LOGIN,
		USR_VIEW_REGISTER,
		USR_VIEW_REGISTER_STEP,
		USR_VIEW_AVATARS,
		USR_VIEW_AVATAREDITOR,
		USR_VIEW_AVATARFIRSTEDIT,
		USR_VIEW_CHILDAVATAREDITOR,
		USR_VIEW_SETTINGS,
		USR_VIEW_ABOUT,
		USR_VIEW_CHILDSETTINGS,

		// Events
		USR_CLOSE_EDIT,
		USR_ADD_AVATAR,
		USR_UPD_AVATAR,
		USR_DEL_AVATAR,
		USR_DO_LOGIN,
		USR_DO_LOGOUT,
		USR_DO_REGISTER,
		USR_UPD_LOCALE,
		USR_TERM_TOGGLE,
		USR_SET_ACTIVE_CHILD,
		USR_SECTION_CHANGED,
		USR_SECTION_UNCHANGE,
		USR_COUNTRY_CHANGED,
		USR_CHANGE_SLEEP_TIME,
		USR_UPD_GUEST_COUNTRY,
		USR_OPEN_CHILD_AVATAR_EDIT,
		USR_CHILD_AVATAR_CHANGE,
		USR_CLOSE_CHILD_AVATAR_EDIT,

		APP_RATER_OPEN,
		APP_RATER_ACCEPTED,
		APP_RATER_REJECTED,
		APP_RATER_LATER,

		REASON_REGISTER_OPEN,
		REASON_REGISTER_CANCEL,
		REASON_REGISTER_REGISTER,

		PG_OPEN,
		PG_VERIFIED,
		PG_CANCEL,

		ENV_UPD,

		// SLEEP LOCK
		SLEEP_LOCK_DID_SHOW,
		SLEEP_LOCK_DID_HIDE,


		INTERNET_AVAILABILITY_CHANGED,

		// Creator Drawing

		CREATOR_FILL_WITH_COLOR,
		CREATOR_SELECT_COLOR,
		CREATOR_SELECT_ERASER,
		CREATOR_LOAD_DRAWING,
		CREATOR_GO_TO_NEXT_DRAWING,
		CREATOR_GO_TO_PREV_DRAWING,
		CREATOR_OPEN_GALLERY,
		CREATOR_CLOSE_GALLERY,
		CREATOR_MIX_COLORS,
		//Creator Free Hand Drawing
		CREATOR_LOAD_FREE_HAND_DRAWING,
		CREATOR_PROCESS_START_FREE_HAND_DRAWING,
		CREATOR_PROCESS_STOP_FREE_HAND_DRAWING,
		CREATOR_ALLOW_SWITCH_DRAWINGS,
		CREATOR_PREVENT_SWITCH_DRAWINGS,
		//Creator Model
		CREATOR_OPEN_MODEL,
		CREATOR_CLOSE_MODEL,
		CREATOR_OPEN_DRAWING,
		CREATOR_SHOW_SCREENSHOT_OPTIONS,

		// Bubble events
		BUBBLE_OPEN_GAME,
		BUBBLE_START_GAME,

		BUBBLE_ADD,
		BUBBLE_ADD_END,
		BUBBLE_VIEWPORT_MOVED,
		BUBBLE_ADD_ROOT, // Forcibly induce a new root
		BUBBLE_STAR_REPLENISH,

		BUBBLE_BOMB_EXPLODED,

		BUBBLE_GOALCOMPLETE,
		BUBBLE_STARTANK_ANCHORS,
		BUBBLE_SCREEN_PAN,

		BUBBLE_EVENT,

		BUBBLE_ONBOARDING_START,
		BUBBLE_ONBOARDING_END,

		ANALYTICS_TRACK_EVENT,

		ANALYTICS_TRACK_SCREEN,

		OPEN_WAKABUBBLE_GAME,

		WAKABUBBLE_START,

		WAKABUBBLE_CLOSED,
		WAKABUBBLE_POP,

		CLOSE_WAKABUBBLE_GAME,


      //onboarding
        ONBOARDING_SWIPED_CONTENT,
        ONBOARDING_SWIPED_ISLANDS,
        ONBOARDING_TYPE_ACTIVATED,

		// Story Player related
		STORYPLAYER_LOAD_STORY,
		STORYPLAYER_FINISH_LOAD_REQ_RES,
		STORYPLAYER_FINISH_LOAD_FIRST_PAGE,
		STORYPLAYER_START_LOAD_PAGE,
		STORYPLAYER_FINISH_LOAD_PAGE,
		STORYPLAYER_GO_TO_PAGE,
		STORYPLAYER_EXIT_STORY,

		// Wallet / Stars
		STARS_GAINED,
		STARS_USED,

		// API Demo
		OPEN_ARVIEW,
		AR_TRACKABLE_DETECTED,
		AR_TRACKABLE_LOST,
		AR_CLOSE_MODELVIEW,

		CLOSE_LOG,

		// Bucket game
		BUCKET_COUGHT_ITEM,
		BUCKET_LOST_ITEM,

		// Memory game
		MEM_UNLOCKED_CARD,

		QUIZ_NEXT_QUESTION,
		QUIZ_CORRECT_ANSWER,
		QUIZ_WRONG_ANSWER,

		AK_LOST_BALL,
		AK_BLOCK_DESTROYED,
		AK_BLOCKS_CLEARED,

		REFRESH_CATALOG_NONET
	}

	public enum SurpriseryRenderState {
		COLLECTION,
		QRREADER,
		MACHINE,
		/// <summary>
		/// Open aliases COLLECTION (both are 0), so it is also the default state.
		/// </summary>
		Open = COLLECTION
	}
	public enum SurpriseryColletionState {
		VIEW_COLLECTION,
		VIEW_ITEM,
		VIEW_UNLOCKED
	}
}
