/*
 * Names every call the app makes to its web API, from device registration and session start
 * through login, account, avatar and child settings, to the catalogs and address lookups.
 */
namespace PeldaNor
{
    /// <summary>
    /// The web API's endpoints; ServiceManager.LinkList maps each to its address template.
    /// </summary>
    public enum APIEndpoint
    {
        /// <summary>
        /// No member has an explicit value, so each is numbered by its position from 0, and adding
        /// or moving one renumbers every member after it.
        /// </summary>
        DEVICE_REGISTER,
        SESSION_START,
        COUNTRY_LIST,
        SMSVALIDATION,
        EMAILVALIDATION,
        TERMS,
        LOGIN,
        LOGOUT,
        ABOUT,
        PASSWORDRECOVERY,
        UNLOCKED_SURPRISES,
        VALIDATE_QR,
        UNLOCK_SURPRISE,
        REGISTER,
        REGISTER_PUSH,
        USER_INFO,
        USER_AVATAR,
        USER_NOTIFICATION_SETTINGS,
        UPDATE_SETTINGS,
        UPDATE_NOTIFICATIONS,
        CREATE_AVATAR,
        UPDATE_AVATAR,
        DELETE_AVATAR,
        GET_CHILD_SETTINGS,
        SET_CHILD_SETTINGS,
        AVATAR_LIST,
        CATALOG,
        GET_CONTENT_MANAGER,
        GET_PLANETCATALOG,
        GET_SURPRISERYCATALOG,
        DAILY_SUP,
        GET_IP_ADDRESS,
        CHECK_DP_FOOTPRINT,
        IP_LOOKUP
    }
}
