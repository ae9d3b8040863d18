/*
 * Switches the app between its main menu and player screens in response to Flux events from the
 * EmojiMusic store, which it observes after registering in Start. The first database event decides
 * startup: it opens the menu when the load succeeded or data is already held, and otherwise shows
 * a message whose callback closes the external app. Album presses set the store's current
 * playlist, then either request its tracklist or open the player, depending on loaded tracks,
 * connectivity and offline availability. Screen changes run as coroutines that crossfade the
 * background music and the player, then swap the active roots after 1.5 seconds.
 */
using System.Collections;
using FluxUnity;
using MKExternal;
using TaltaZo;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace EmojiMusic
{
    public class EmojiMusic_SceneManagmentRenderer : FluxBaseRenderer
    {

        public GameObject main_introLoading;
        private EmojiMusic_IntroLoadingRenderer introManager;
        public GameObject main_menu;
        public GameObject main_loading;
        private UI.EmojiMusic_LoadingManager loadingManager;
        public GameObject main_player;

        /// <summary>
        /// True until the first database event is handled; that event, whatever its type, is
        /// treated as the startup result, and every later one takes the post-startup path.
        /// </summary>
        bool init = true;
        /// <summary>
        /// Set when an album press had to request a tracklist, so that the tracklist event that
        /// follows opens the player even though the load succeeded.
        /// </summary>
        bool openOnTracklist;

        public override void Refresh(IFluxEvent transition)
        {
            if (transition == null)
            {
                return;
            }

            if (transition is EmojiMusic_DatabaseEvt)
            {
                EmojiMusic_DatabaseEvt recievedAction = (EmojiMusic_DatabaseEvt) transition;
                if (init)
                {
                    if (recievedAction.success)
                    {
                        StartMainMenu();
                    }
                    else if (Singleton<EmojiMusic_DataManager>.instance.HasData())
                    {
                        StartMainMenu();
                    }
                    else
                    {
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_FIRST_TIME,
                                ErrorMessages.CONTENT_FIRST_TIME), false, (payload) =>
                            {
                                Debug.Log("EXIT APP");
                                MKExternalInterface.Instance.CloseExternalApp.Invoke();
                            });
                    }

                    // Cleared after all three startup outcomes, so a later database event never
                    // reruns startup.
                    init = false;
                    return;
                }

                // After startup, only a failed tracklist load, or the one an album press asked
                // for, matters here. The player can still open if the current playlist is
                // available offline.
                if (recievedAction.info == EmojiMusic_DatabaseEvt.TYPE.TRACKLIST &&
                    (!recievedAction.success || openOnTracklist))
                {
                    openOnTracklist = false;
                    if (recievedAction.success ||
                        FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.IsAvalilableOffline())
                    {
                        SwitchToPlayer();
                    }
                    else
                    {
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_PLAYLIST_OTHER,
                                ErrorMessages.CONTENT_PLAYLIST_OTHER));
                    }

                    return;
                }

            }
            else if (transition is EmojiMusic_PlayAlbum)
            {
                int playlistIndex = ((EmojiMusic_PlayAlbum) transition).playlistIndex;

                // The selection is written to the shared store before any branch runs, so the
                // offline check below and the player read this playlist.
                FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist =
                    FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.GetPlaylistByIndex(playlistIndex);

                if (FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.tracks.Count == 0)
                {
                    // The tracks are not loaded yet, so the player opens later from the TRACKLIST
                    // event handled above rather than here.
                    openOnTracklist = true;
                    Singleton<EmojiMusic_DataManager>.instance.LoadTracklist(playlistIndex);
                }
                else if (Singleton<COM.EmojiMusic_InternetChecker>.instance.HasInternet)
                {
                    SwitchToPlayer();
                }
                else if (FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.IsAvalilableOffline())
                {
                    SwitchToPlayer();
                }
                else
                {
                    Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(ErrorMessages.GetMessage(
                        ErrorMessages.TITLE_PLAYLIST_OTHER, ErrorMessages.CONTENT_PLAYLIST_OTHER));
                }
            }
            else if (transition is EmojiMusic_BackToMenuPressed)
            {
                SwitchToMainMenu();
            }
        }

        private void StartMainMenu()
        {
            StartCoroutine(StartMainMenu_routine());
        }

        /// <summary>
        /// Shows the menu root, sets up its scene and albums, then hides the host app's loading
        /// spinner; it completes in one frame because its only yield is the final break.
        /// </summary>
        private IEnumerator StartMainMenu_routine()
        {
            main_menu.SetActive(true);
            main_menu.GetComponentInChildren<EmojiMusic_MainRenderer>().InitializeScene();
            main_menu.GetComponentInChildren<EmojiMusic_MainRenderer>().SetupAlbums();
            MKExternalInterface.Instance.ToggleLoadingSpinner.Invoke(false);
            yield break;
        }

        private void SwitchToPlayer()
        {
            StartCoroutine(SwitchMenus_routine(true));
        }

        private void SwitchToMainMenu()
        {
            try
            {
                // A file named "temp" in the music folder is removed on every return to the menu;
                // any exception, such as a missing folder, is swallowed so the switch still
                // happens.
                System.IO.File.Delete(System.IO.Path.Combine(EmojiMusic_DataManager.musicFolder, "temp"));
            }
            catch (System.Exception)
            {
            }

            StartCoroutine(SwitchMenus_routine(false));
        }

        private IEnumerator SwitchMenus_routine(bool toPlayer)
        {
            // The spinner stays visible through the fades and the wait and is hidden only after
            // the new screen is set up.
            MKExternalInterface.Instance.ToggleLoadingSpinner.Invoke(true);
            if (toPlayer)
            {
                // Both fades start before the wait, so the audio changes while the old screen is
                // still shown.
                Singleton<EmojiMusic_BackgroundMusic>.instance.FadeOut(2.5f, 0);
                Singleton<EmojiMusic_Player>.instance.FadeIn(1f, 1.5f);
            }
            else
            {
                Singleton<EmojiMusic_Player>.instance.FadeOut(2.0f, 0, true);
                Singleton<EmojiMusic_BackgroundMusic>.instance.FadeIn(1, 1.5f);
            }

            // The roots swap only after this wait; menu and player are never active together
            // because one gets toPlayer and the other its negation.
            yield return new WaitForSeconds(1.5f);
            main_menu.SetActive(!toPlayer);
            main_player.SetActive(toPlayer);
            if (toPlayer)
            {
                main_player.GetComponentInChildren<EmojiMusic_PlayerRenderer>().InitializeInfo();
            }
            else
            {
                // Returning to the menu repeats the same scene and album setup calls that startup
                // makes.
                main_menu.GetComponentInChildren<EmojiMusic_MainRenderer>().InitializeScene();
                main_menu.GetComponentInChildren<EmojiMusic_MainRenderer>().SetupAlbums();
            }

            MKExternalInterface.Instance.ToggleLoadingSpinner.Invoke(false);

        }

        private void Awake()
        {
            // All four roots start hidden; the menu appears only once the first database event
            // arrives.
            main_introLoading.SetActive(false);
            main_menu.SetActive(false);
            main_loading.SetActive(false);
            main_player.SetActive(false);
        }

        void Start()
        {
            FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.RegisterObserver(this);
            introManager = main_introLoading.GetComponent<EmojiMusic_IntroLoadingRenderer>();
            loadingManager = main_loading.GetComponent<UI.EmojiMusic_LoadingManager>();

            // If the host provides no context getter, a local tester bridge is used, with its save
            // folder set before it is initialized.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.SaveFolder = "EmojiMusic";
                MKInterfaceTester.Instance.Initialize();
            }
        }
    }
}
