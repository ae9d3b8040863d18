/*
 * Message classes sent through the Flux dispatcher for database results, playlist and track
 * selection, unlocking and timeouts. Most of them only carry an index or a flag.
 * EmojiMusic_Dispatcher is the dispatcher singleton for these messages.
 */
using FluxUnity;
using UnityEngine;

namespace EmojiMusic
{
//Database Events
    public class EmojiMusic_DatabaseEvt : IFluxAction, IFluxEvent
    {
        public bool success;

        /// <summary>
        /// Says which kind of database data a result refers to; NONE is the constructor's default
        /// when only a success flag is passed.
        /// </summary>
        public enum TYPE
        {
            NONE,
            LOGIN,
            PLAYLIST,
            TRACKLIST
        }
        
        public TYPE info;

        public EmojiMusic_DatabaseEvt (bool _success, TYPE _info = TYPE.NONE)
        {
            success = _success;
            info = _info;
        }
    }

//Playlist Events
    public class EmojiMusic_PlayAlbum : IFluxAction, IFluxEvent
    {
        public int playlistIndex;
    }

    public class EmojiMusic_AlbumPressed : IFluxAction, IFluxEvent
    {
        public int playlistIndex;
        public bool isQrCode ;
    }

    public class EmojiMusic_MusicPressed : IFluxAction, IFluxEvent
    {
        public int trackIndex;
        public bool fromEnding;
    }

    public class EmojiMusic_BackToMenuPressed : IFluxAction, IFluxEvent
    {
    }

    public class EmojiMusic_UnlockPlaylist : IFluxAction, IFluxEvent
    {
        public int playlistIndex;
        public string code;
        /// <summary>
        /// True unless the sender clears it, so an unlock request counts as code-based by default.
        /// </summary>
        public bool wasCode = true;
    }
    
    public class EmojiMusic_UnlockPlaylistSuccess : IFluxAction, IFluxEvent
    {
        public int playlistIndex;
    }

    public class EmojiMusic_TimesUp : IFluxAction, IFluxEvent
    {
    }

    public class EmojiMusic_ErrorMusic : IFluxAction, IFluxEvent
    {
    }
    
    public class EmojiMusic_Dispatcher : FluxDispatcher<EmojiMusic_Dispatcher>
    {
        // Empty class, so it can have a custom inspector

    }
}
