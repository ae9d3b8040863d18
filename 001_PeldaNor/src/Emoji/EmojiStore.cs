/*
 * Holds the emoji menu's state: which view is showing, which emoji is selected, which one is
 * waiting for purchase or was just unlocked, and the child's saved unlocks. Renderers dispatch
 * actions through EMDispatcher, OnDispatch updates the state and calls EmitChanges, and the
 * renderers then read these properties back. An emoji can be unlocked by paying stars through the
 * external interface, whose callback completes the unlock, or by a QR code. The code is checked at
 * startup and again after the QR scanner returns and the main scene is reopened. Both paths save
 * the unlock and switch to the celebration view.
 */
using FluxUnity;
using UnityEngine;
using MKExternal;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace Emoji
{
    public class EmojiStore : FluxBaseMonoBehaviourStore<EmojiStore>
    {
        [SerializeField] private RectTransform _StarSource;
        [SerializeField] private EmojiDatabase _EmojiDatabase;

        /// <summary>
        /// Created per child ID in Initialize and queried by emoji name to know which emoji are
        /// unlocked.
        /// </summary>
        public EmojiPersistentData PersistentData { get; private set; }
        public EmojiDatabase EmojiDatabase { get { return _EmojiDatabase; } }
        /// <summary>
        /// The child ID as text, or "Guest" when the context ID is zero or negative.
        /// </summary>
        public string ChildID { get; private set; }
        public EmojiMenuState State { get; private set; }

        public override int FluxStoreID
        {
            get { return 0; }
        }

        public override IFluxDispatcher Dispatcher
        {
            get { return EMDispatcher.Instance; }
        }

        public MKAppContextData AppContextData { get; private set; }

        /// <summary>
        /// The emoji chosen on the unlock view. It is cleared as soon as a star payment is
        /// requested.
        /// </summary>
        public EmojiScriptable ToUnlock { get; private set; }
        /// <summary>
        /// The emoji just unlocked, which the celebration view shows. It is cleared when
        /// CelebrationFinished arrives.
        /// </summary>
        public EmojiScriptable UnlockedEmoji { get; private set; }
        public EmojiScriptable SelectedEmoji { get; private set; }

        public float TrackerInitDelay { get { return 3.0f; } }

        protected override bool ShouldDestroyOnLoad()
        {
            return false;
        }

        protected override void Initialize()
        {
            Debug.LogError("Emoji Store started!");

            State = EmojiMenuState.MainView;

            // A null GetAppContext means there is no host bridge, so the debug tester is
            // initialized before GetAppContext is invoked below.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
            }

            AppContextData = MKExternal.MKExternalInterface.Instance.GetAppContext();

            // For example, child ID 42 gives "42", while 0 or -1 both give "Guest", so every
            // non-positive ID maps to the same key.
            if(AppContextData.ChildID > 0)
            {
                ChildID = AppContextData.ChildID.ToString();
            }
            else
            {
                ChildID = "Guest";
            }

            PersistentData = EmojiPersistentData.Create(ChildID);

            if(EmojiDatabase.database == null)
            {
                Debug.LogError("WTF, no database!!!");
            }

            // Copies each asset's Locked flag from this child's saved data so the views reflect
            // this child's unlocks.
            foreach (EmojiScriptable element in EmojiDatabase.database)
            {
                element.Locked = !PersistentData.IsUnlocked(element.name);
            }

            // Find returns null when no entry is named "Happy".
            SelectedEmoji = EmojiDatabase.database.Find((EmojiScriptable x) => x.name.Equals("Happy"));

            // A code scanned before launch is applied at once. If it unlocks a new emoji, the
            // store starts in the celebration view instead of the main view.
            QRUnlock(AppContextData.ScannedQRCode);
        }

        public override void OnDispatch(IFluxAction action)
        {
            // Each action type is tested in turn, and actions not listed here are ignored.
            if(action is SelectEmoji)
            {
                SelectedEmoji = (action as SelectEmoji).Emoji;
                EmitChanges(new MaskUpdateEvent());
            }
            else if (action is ShowUnlockView)
            {
                ToUnlock = (action as ShowUnlockView).Emoji;
                // A null emoji leaves the state unchanged and emits nothing.
                if(ToUnlock != null)
                {
                    State = EmojiMenuState.UnlockView;

                    // The avatar is opened in portrait only if it is not already showing.
                    if (!MKExternal.MKExternalInterface.Instance.IsAvatarShowing())
                    {
                        MKExternal.MKExternalInterface.Instance.OpenAvatar(() => { Debug.LogError("Showing avatar"); }, this, "UI", ScreenOrientation.Portrait);
                    }

                    EmitChanges();
                }
            }
            else if (action is Emoji.UnlockWithStars)
            {
                // Nothing happens when no emoji was chosen on the unlock view.
                if(ToUnlock != null)
                {
                    if (UnlockWithStars(ToUnlock))
                    {
                        // Success here only means the payment was requested. The state changes
                        // inside the UseStarsAvatar callback.
                        ToUnlock = null;
                    }
                    else
                    {
                        // The state stays at UnlockView, and renderers receive UnlockFailedEvent.
                        EmitChanges(new UnlockFailedEvent());
                    }
                }
            }
            else if (action is ShowMainView)
            {
                // The avatar is closed only when leaving the unlock view, the view that opened it.
                if(State == EmojiMenuState.UnlockView && MKExternalInterface.Instance.IsAvatarShowing())
                {
                    MKExternalInterface.Instance.CloseAvatar();
                }

                State = EmojiMenuState.MainView;
                EmitChanges();
            }
            else if (action is Emoji.OpenQR)
            {
                OpenQR();
            }
            else if(action is CelebrationFinished)
            {
                // The new emoji becomes the selection, and NavigateToEmoji makes MainRenderer
                // scroll to it.
                SelectedEmoji = UnlockedEmoji;
                UnlockedEmoji = null;

                State = EmojiMenuState.MainView;
                EmitChanges(new NavigateToEmoji());
            }
            else if(action is PhotoStart)
            {
                State = EmojiMenuState.PhotoView;
                EmitChanges(new OpeningPhotoEvent());
            }
            else if(action is PhotoSaved)
            {
                // The state is not changed; renderers are only notified again.
                EmitChanges();
            }
        }

        private bool UnlockWithStars(EmojiScriptable emoji)
        {
            // Exact payment is allowed. With 10 stars, a price of 10 gives 0 and passes, while a
            // price of 11 gives -1 and fails, which pings the star counter instead.
            if(MKExternalInterface.Instance.GetStars() - emoji.price >= 0)
            {
                Debug.LogError("To unlock " + emoji.name);
                // Unlocking, saving, switching to CelebrationView and closing the avatar all
                // happen in this callback. The method returns true before the callback runs.
                MKExternalInterface.Instance.UseStarsAvatar(emoji.price, _StarSource.position, string.Format("Emoji {0} Unlocked with stars", emoji.name), this, () => 
                {
                    emoji.Locked = false;
                    UnlockedEmoji = emoji;

                    PersistentData.UnlockEmoji(emoji.name);
                    State = EmojiMenuState.CelebrationView;
                    EmitChanges(new UnlockSuccessEvent());
                    MKExternalInterface.Instance.CloseAvatar();
                });

                return true;
            }
            else
            {
                MKExternal.MKExternalInterface.Instance.PingAvatarStars();
                return false;
            }
        }

        private void OpenQR()
        {
            // OpeningQREvent is emitted in the main view before control passes to the QR service.
            State = EmojiMenuState.MainView;
            EmitChanges(new OpeningQREvent());
            // The first callback reopens the scene with an empty code, which QRUnlock rejects. The
            // second callback passes on the scanned code.
            MKExternalInterface.Instance.OpenQRService(() => {
                State = EmojiMenuState.MainView;
                NavigateBack(string.Empty);
            }, (string qrCode) => {
                Debug.LogError("Returned this code: " + qrCode);
                NavigateBack(qrCode);
            }, ScreenOrientation.Portrait);
        }

        private void NavigateBack(string qrCode)
        {
            // Reopens the main emoji scene and applies the code only when the scene-open callback
            // fires.
            MKExternal.MKExternalInterface.Instance.OpenScene("scn_emoji_main", () => {
                QRUnlock(qrCode);
            }, false);
        }

        private bool QRUnlock(string qrCode)
        {
            // A null or empty code, an unknown code and an already unlocked emoji all return false
            // with no state change.
            if (!string.IsNullOrEmpty(qrCode))
            {
                EmojiScriptable scriptable = _EmojiDatabase.GetEmoji(qrCode);
                if (scriptable != null && !PersistentData.IsUnlocked(scriptable.name))
                {
                    UnlockedEmoji = scriptable;
                    UnlockedEmoji.Locked = false;
                    PersistentData.UnlockEmoji(UnlockedEmoji.name);
                    MKExternalInterface.Instance.TrackAnalyticsEvent("Emoji", "UnlockedEmojiWithQR", UnlockedEmoji.name, null);
                    State = EmojiMenuState.CelebrationView;
                    EmitChanges(new UnlockSuccessEvent());
                    return true;
                }
            }

            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
            
            // After base disposal, the store's transform is moved under a newly created empty
            // GameObject.
            GameObject go = new GameObject();
            transform.SetParent(go.transform);
        }
    }
}
