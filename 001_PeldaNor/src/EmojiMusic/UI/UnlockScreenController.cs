using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EmojiMusic.UI
{
    /// <summary>
    /// The panel over a locked playlist: unlock it with 20 stars or with a code. Both buttons send
    /// EmojiMusic_UnlockPlaylist; the store answers with a success event or with ErrorStarCount,
    /// ErrorInputCode or a message.
    /// </summary>
    public class UnlockScreenController : TaltaZo.Singleton<UnlockScreenController>
    {
        public const string ERROR_STARS = "You need 20 stars to unlock this playlist.";
        public const string ERROR_CODE = "Check the code and try again.";

        public TextMeshProUGUI text_Name;
        public TextMeshProUGUI text_Error;
        public InputField input_Code;

        public int playlistIndex { get; private set; }

        public void Setup(EmojiMusic_Playlist playlist)
        {
            playlistIndex = EmojiMusic_Store.Instance.GetPlaylistIndex(playlist);
            text_Name.text = playlist.GetName();
            text_Error.text = "";
            input_Code.text = "";
        }

        public void ShowPanel()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Closed by an unlock the cards stay off for the success panel; closed by the user they
        /// take taps again.
        /// </summary>
        public void HidePanel(bool unlocked)
        {
            gameObject.SetActive(false);
            if (!unlocked)
            {
                EmojiMusic_MainRenderer mainRenderer = FindObjectOfType<EmojiMusic_MainRenderer>();
                if (mainRenderer != null)
                {
                    mainRenderer.SetButtonsState(true);
                }
            }
        }

        public void OnStarsButtonPressed()
        {
            text_Error.text = "";
            EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_UnlockPlaylist { playlistIndex = playlistIndex, wasCode = false });
        }

        public void OnCodeButtonPressed()
        {
            string code = input_Code.text.Trim();
            if (code.Length == 0)
            {
                ErrorInputCode();
                return;
            }
            text_Error.text = "";
            EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_UnlockPlaylist { playlistIndex = playlistIndex, code = code, wasCode = true });
        }

        public void OnCloseButtonPressed()
        {
            HidePanel(false);
        }

        public void ErrorStarCount()
        {
            text_Error.text = ERROR_STARS;
        }

        public void ErrorInputCode()
        {
            text_Error.text = ERROR_CODE;
            input_Code.text = "";
        }
    }

    /// <summary>
    /// The panel shown after an unlock: play the playlist now or go back to the albums.
    /// </summary>
    public class UnlockScreenSuccessController : MonoBehaviour
    {
        public TextMeshProUGUI text_Name;

        int playlistIndex;

        public void Setup(EmojiMusic_Playlist playlist, int index)
        {
            playlistIndex = index;
            text_Name.text = playlist.GetName();
        }

        public void OnPlayButtonPressed()
        {
            gameObject.SetActive(false);
            EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_AlbumPressed { playlistIndex = playlistIndex });
        }

        public void OnCloseButtonPressed()
        {
            gameObject.SetActive(false);
            EmojiMusic_MainRenderer mainRenderer = FindObjectOfType<EmojiMusic_MainRenderer>();
            if (mainRenderer != null)
            {
                mainRenderer.SetButtonsState(true);
            }
        }
    }
}
