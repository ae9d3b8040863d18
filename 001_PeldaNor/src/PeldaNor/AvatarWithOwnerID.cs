namespace PeldaNor
{
    /// <summary>
    /// An avatar with the id of the user or child it belongs to, as listed for recording and
    /// listening to a content's speeches.
    /// </summary>
    public struct AvatarWithOwnerID
    {
        /// <summary>
        /// The owner id of the content's own speeches (HTMLContentRenderer: "the content owner").
        /// </summary>
        public const int DefaultRecordOwnerID = -3;

        public Avatar avatar;
        public int ownerID;

        public AvatarWithOwnerID(Avatar avatar, int ownerID)
        {
            this.avatar = avatar;
            this.ownerID = ownerID;
        }

        public static AvatarWithOwnerID DefaultRecordAvatar()
        {
            return new AvatarWithOwnerID(new Avatar(), DefaultRecordOwnerID);
        }
    }
}
