/*
 * Most of these actions are bare markers whose type names a screen or a step. The others carry a
 * Child, a child's ID, a locale, a country code, a star change, a progress payload, a user id or a
 * sleep time.
 */
using FluxUnity;

namespace PeldaNor
{
    // Actions of the account and children screens, handled by UserManagerStore.

    public class MK_USR_MANAGER_SETUP : IFluxAction { }
    public class MK_USR_SYNC_DATA : IFluxAction { }
    public class MK_USR_VIEW_LOGIN : IFluxAction { }
    public class MK_USR_VIEW_REGISTER : IFluxAction { }
    public class MK_USR_VIEW_AVATARS : IFluxAction { }
    public class MK_USR_VIEW_SETTINGS : IFluxAction { }
    public class MK_USR_VIEW_ABOUT : IFluxAction { }
    public class MK_USR_VIEW_CHILDSETTINGS : IFluxAction { }
    public class MK_USR_VIEW_CHILDAVATAREDITOR : IFluxAction { }
    public class MK_USR_VIEW_AVATARFIRSTEDIT : IFluxAction { }
    public class MK_USR_CLOSE_EDIT : IFluxAction { }
    public class MK_USR_CLOSE_CHILD_AVATAR_EDIT : IFluxAction { }
    public class MK_USR_CHILD_AVATAR_CHANGE : IFluxAction { }

    /// <summary>
    /// A section of the settings has unsaved changes.
    /// </summary>
    public class MK_USR_SECTION_CHANGED : IFluxAction { }

    /// <summary>
    /// The section's changes were saved or dropped.
    /// </summary>
    public class MK_USR_SECTION_UNCHANGE : IFluxAction { }

    /// <summary>
    /// Opening the editor, and adding, updating or deleting an avatar, each carry the whole Child
    /// the change applies to.
    /// </summary>
    public class MK_USR_VIEW_AVATAREDITOR : IFluxAction
    {
        public Child Child;
    }

    public class MK_USR_ADD_AVATAR : IFluxAction
    {
        public Child Child;
    }

    public class MK_USR_UPD_AVATAR : IFluxAction
    {
        public Child Child;
    }

    public class MK_USR_DEL_AVATAR : IFluxAction
    {
        public Child Child;
    }

    public class MK_USR_SET_ACTIVE_CHILD : IFluxAction
    {
        /// <summary>
        /// Names the child by its numeric ID, not by a Child object as the avatar actions do.
        /// </summary>
        public int ChildID;
    }

    public class MK_USR_UPD_LOCALE : IFluxAction
    {
        public Locale Locale;
    }

    /// <summary>
    /// InternetChecker dispatches this when the server's reply names a country other than the
    /// default user's locale country; it carries that reply's code.
    /// </summary>
    public class MK_USR_UPD_GUEST_COUNTRY : IFluxAction
    {
        public string CountryCode;
    }

    public class MKUserDoLogout : IFluxAction { }
    public class MKUserCountryChanged : IFluxAction { }
    public class MKUserRegisterOpen : IFluxAction { }
    public class MK_REASON_REGISTER_OPEN : IFluxAction { }

    /// <summary>
    /// Opens the app rater; the next three actions are its answers: accepted, rejected and later.
    /// </summary>
    public class MKOpenAppRater : IFluxAction { }
    public class MKAppRaterAccepted : IFluxAction { }
    public class MKAppRaterRejected : IFluxAction { }
    public class MKAppRaterLater : IFluxAction { }

    /// <summary>
    /// Gained and used stars share one payload type, so the action type alone tells which way the
    /// count moved.
    /// </summary>
    public class MK_CHILD_STARS_GAINED : IFluxAction
    {
        public AvatarStarChange AvatarStarChange;
    }

    public class MK_CHILD_STARS_USED : IFluxAction
    {
        public AvatarStarChange AvatarStarChange;
    }

    /// <summary>
    /// How far (0 to 1) a child got through a catalog item, e.g. a story.
    /// </summary>
    public class ChildReachedCatalogItemCompletionMilestonePayload
    {
        public string ItemId;
        public float Progress;
    }

    /// <summary>
    /// Wraps the payload class above instead of carrying its fields directly.
    /// </summary>
    public class MK_CHILD_REACHED_CATALOG_ITEM_COMPLETION_MILESTONE : IFluxAction
    {
        public ChildReachedCatalogItemCompletionMilestonePayload Payload;
    }

    /// <summary>
    /// Drawings report their progress with their own payload type, not the catalog item payload.
    /// </summary>
    public class MK_CHILD_REACHED_DRAWING_COMPLETION_MILESTONE : IFluxAction
    {
        public ChildReachedDrawingProgress Payload;
    }

    public class MK_USR_DO_REGISTER : IFluxAction
    {
        public string UserID;
    }

    public class MK_USR_CHANGE_SLEEP_TIME : IFluxAction
    {
        public int SleepTime;
    }
}
