/*
 * Keeps the state of the Ralvovik mask menu as a Flux store: dispatched actions update the screen
 * state, the selected mask and the pending unlock, and change events are then emitted. On
 * initialization it reads the app context, using a test bridge when none is provided, chooses a
 * child ID, loads that child's saved unlocks and resets each database entry's lock and trial
 * flags. Masks are unlocked by spending stars or by scanning a QR code. The QR path hands control
 * to an external scanner and finishes the unlock only after the main scene is reopened.
 */
using Cynero;
using Cynero.MK;
using FluxUnity;
using MKExternal;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace Cynero.MK.Ralvovik
{
    /// <summary>
    /// Runs this component's Unity callbacks before scripts at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public class RalvovikStore : FluxBaseMonoBehaviourPersistentStore<RalvovikStore>
    {
        public RalvovikPersistentData PersistentData { get; private set; }
        [SerializeField] private RalvovikDatabase m_RalvovikDatabase;
        public RalvovikDatabase RalvovikDatabase { get { return m_RalvovikDatabase; } }
        public string ChildID { get; private set; }
        public RalvovikMenuState ScreenState { get; private set; }
        [SerializeField] private FontsScriptable _Fonts;
        public LocalizationHub LocHub;

        /// <summary>
        /// Both values are public and serialized, so the inspector value overrides these defaults.
        /// </summary>
        public float TrialTime = 60;
        public float MouthOpenTimer = 4;

        /// <summary>
        /// Each finished trial for the selected mask is appended here; nothing in this class reads
        /// it back.
        /// </summary>
        List<RalvovikProfession> _TrialProfessions = new List<RalvovikProfession>();

        #region Store
        public override int FluxStoreID { get { return 0; } }
        public override IFluxDispatcher Dispatcher
        {
            get
            {
                return LanririxDispatcher.Instance;
            }
        }
        #endregion Store

        public MKAppContextData AppContextData { get; private set; }

        public RalvovikScriptable ToUnlock { get; set; }
        public RalvovikScriptable UnlockedRalvovikMask { get; private set; }
        public RalvovikScriptable SelectedMask { get; private set; }

        /// <summary>
        /// Returns false to the base store's check on destruction during scene loads.
        /// </summary>
        protected override bool ShouldDestroyOnLoad()
        {
            return false;
        }

        protected override void Initialize()
        {
            print("Ralvovik Store started");

            ScreenState = RalvovikMenuState.SelectionView;
            // A null GetAppContext delegate means no host supplied a context, so the tester is set
            // up with its own save folder before the call below uses it.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "Ralvovik";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();
            // A positive ID becomes its decimal string (42 gives "42"); zero or negative IDs share
            // the "Guest" save.
            if (AppContextData.ChildID > 0)
            {
                ChildID = AppContextData.ChildID.ToString();
            }
            else
            {
                ChildID = "Guest";
            }
            PersistentData = RalvovikPersistentData.Create(ChildID, AppContextData.ContentSavePath);
            // Each start rebuilds the lock state from saved data and clears TrialOver, so trial
            // expiry does not outlive a session.
            foreach (var ralvovik in RalvovikDatabase.Database)
            {
                ralvovik.Value.IsLocked = PersistentData.IsUnlocked(ralvovik.Value.Profession) ? false : true;
                ralvovik.Value.TrialOver = false;
            }
        }

        public void ChangeLang(string lang)
        {
            // Changing this key changes which font GetFontByCode returns.
            AppContextData.CountryCode = lang;
        }

        /// <summary>
        /// Actions are matched by type in order, and only the first matching branch runs.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is RalvovikChangeMenuStateAct)
            {
                RalvovikChangeMenuStateAct changeAction = (RalvovikChangeMenuStateAct)action;
                if (changeAction.NewState == RalvovikMenuState.SelectionView)
                {
                    ScreenState = RalvovikMenuState.SelectionView;
                    EmitChanges(new RalvovikMenuStateChangedEvt());
                }
                else if (changeAction.NewState == RalvovikMenuState.MainView)
                {
                    // SelectedMask is assigned before the check below, so it changes even when
                    // entering MainView is refused for a locked mask whose trial is over.
                    SelectedMask = RalvovikDatabase.Database[changeAction.Ralvovik];

                    if (SelectedMask.IsLocked && SelectedMask.TrialOver)
                        return;

                    ScreenState = RalvovikMenuState.MainView;
                    EmitChanges(new RalvovikMenuStateChangedEvt());
                }
            }
            else if (action is RalvovikTrialChanged)
            {
                var trial = (RalvovikTrialChanged)action;
                // Only a finished trial for the currently selected mask's profession moves to
                // UnlockView; other trial updates are ignored.
                if (trial.Finished && trial.Profession == SelectedMask.Profession)
                {
                    _TrialProfessions.Add(trial.Profession);

                    ScreenState = RalvovikMenuState.UnlockView;
                    MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Unlocked Character With Stars", trial.Profession.ToString(), null);
                    EmitChanges(new RalvovikMenuStateChangedEvt());
                    return;
                }
            }
            else if (action is RalvovikUnlockWithStars)
            {
                // Nothing happens unless a mask was placed in ToUnlock beforehand.
                if (ToUnlock == null)
                    return;


                // A true result only means enough stars were available and the spend was
                // requested; the unlock itself happens in the spend callback, but ToUnlock is
                // cleared right away.
                if (UnlockWithStars(ToUnlock))
                {
                    ToUnlock = null;
                }
                else
                {
                    EmitChanges(new RalvovikUnlockFailedEvent());
                }
            }
            else if (action is RalvovikOpenQR)
            {
                OpenQR();
            }
            else if (action is RalvovikCelebrationFinished)
            {
                // Clearing both masks returns the menu to a clean selection state after the
                // celebration.
                UnlockedRalvovikMask = null;
                ToUnlock = null;
                ScreenState = RalvovikMenuState.SelectionView;
                EmitChanges(new RalvovikMenuStateChangedEvt());
            }
            else if (action is RalvovikPhotoStart)
            {
                ScreenState = RalvovikMenuState.PhotoView;

                MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Taking picture", SelectedMask.Name, null);

                EmitChanges(new RalvovikOpeningPhotoEvent());
            }
            else if (action is RalvovikPhotoSaved)
            {
                // Emits with no specific event, just signalling that the store changed.
                EmitChanges();
            }
        }

        private void OpenQR()
        {
            ScreenState = RalvovikMenuState.SelectionView;
            EmitChanges(new RalvovikOpeningQREvent());
            // The first callback passes an empty code to NavigateBack, which QRUnlock treats as
            // nothing to unlock; the second passes the scanned code on.
            MKExternalInterface.Instance.OpenQRService(() =>
            {
                ScreenState = RalvovikMenuState.SelectionView;
                NavigateBack(string.Empty);
            },
            (qrCode) =>
            {
                Debug.LogError("Returned this code: " + qrCode);
                NavigateBack(qrCode);
            }, ScreenOrientation.Portrait);
        }


        void NavigateBack(string qrCode)
        {
            // The unlock waits for the scene-loaded callback, so its state change and success
            // event come after the main scene is open again.
            MKExternalInterface.Instance.OpenScene("scn_ralvovik_main", () =>
                {
                    QRUnlock(qrCode);
                }, false);
        }

        bool QRUnlock(string qrCode)
        {
            // Returns false for an empty code, an unknown code, or a mask whose profession is
            // already saved as unlocked; only a newly unlocked mask is saved, tracked and
            // celebrated.
            if (!string.IsNullOrEmpty(qrCode))
            {
                RalvovikScriptable foundRalvovik = m_RalvovikDatabase.GetRalvovikMask(qrCode);
                if (foundRalvovik != null)
                    print(foundRalvovik.Name);
                if (foundRalvovik != null && !PersistentData.IsUnlocked(foundRalvovik.Profession))
                {
                    UnlockedRalvovikMask = foundRalvovik;
                    UnlockedRalvovikMask.Locked = false;
                    PersistentData.UnlockRalvovik(UnlockedRalvovikMask.Profession);
                    MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "UnlockedRalvovikWithQR", UnlockedRalvovikMask.name, null);
                    ScreenState = RalvovikMenuState.CelebrationView;
                    EmitChanges(new RalvovikUnlockSuccessEvent());
                    return true;
                }
            }
            return false;
        }

        public TMP_FontAsset GetFontByCode()
        {
            TMP_FontAsset font = null;
            // Returns null when the country code has no font entry.
            if (!_Fonts.FontsAssets.TryGetValue(AppContextData.CountryCode, out font))
            {
                return null;
            }

            return font;
        }

        bool UnlockWithStars(RalvovikScriptable ralvovik)
        {
            // Spending is allowed when the balance covers the price exactly: with 50 stars and a
            // price of 50 the difference is 0, but with 30 stars it is -20, so the stars are
            // pinged and false is returned.
            if (MKExternalInterface.Instance.GetStars() - ralvovik.Price >= 0)
            {
                MKExternalInterface.Instance.UseStarsAvatar(ralvovik.Price,
                    Vector3.zero,
                    string.Format("Ralvovik {0} Unlocked with stars", ralvovik.name),
                    this,
                    () =>
                    {
                        // Runs only once the host confirms the spend: it saves the unlock,
                        // switches to CelebrationView and closes the avatar.
                        ralvovik.Locked = false;
                        UnlockedRalvovikMask = ralvovik;
                        PersistentData.UnlockRalvovik(ralvovik.Profession);
                        ScreenState = RalvovikMenuState.CelebrationView;
                        EmitChanges(new RalvovikUnlockSuccessEvent());
                        MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Unlocked Character With Stars", UnlockedRalvovikMask.Name, null);
                        MKExternalInterface.Instance.CloseAndUnloadAvatar();
                    });
                return true;
            }
            else
            {
                MKExternalInterface.Instance.PingAvatarStars();
            }
            return false;
        }

        public override void Dispose()
        {
            // After base disposal, the store's transform is reparented under a newly created empty
            // GameObject.
            base.Dispose();
            var go = new GameObject();
            this.transform.SetParent(go.transform);
        }
    }
}
