namespace PeldaNor
{
    using FluxUnity;

    /// <summary>
    /// Dispatched by ServiceManager.Login once the server accepted the credentials: the account's
    /// info and its children's avatar settings.
    /// </summary>
    public class MKUserDoLogin : IFluxAction
    {
        public UserInfo UserInfo;
        public AvatarSettings AvatarSettings;
    }
}
