/*
 * Builds lists of avatar and owner-ID pairs for the current user and each of their children, for
 * choosing who records speech for a catalog item and whose recording to play. The shared helper
 * puts the user first, then the children in dictionary order, keeping only entries that pass a
 * predicate. The speech variant keeps owners whose recordings directory exists and puts a default
 * record avatar in front. The two titles are localized texts fetched by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class ContentSpeechRecordHelper
    {
        /// <summary>
        /// A guest user drops the entry whose owner ID equals the user's own ID; otherwise every
        /// avatar is kept. isGuest is read once, but the user ID is read again on each predicate
        /// call.
        /// </summary>
        public static List<AvatarWithOwnerID> AllAvatars()
        {
            var user = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser;
            var isGuest = user.IsGuest;
            return AllAvatarsWithPredicate((AvatarWithOwnerID avatar) => 
            {
                var parentID = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.UserID;
                if ( isGuest && avatar.ownerID  == parentID)
                {
                    return false;                    
                }
                return true;
            });
        }
        
        private static List<AvatarWithOwnerID>  AllAvatarsWithPredicate(Predicate<AvatarWithOwnerID> predicate)
        {
            var user = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser;
            var child = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;
            var allItems = new List<AvatarWithOwnerID>();
            
            var parentInfo = new AvatarWithOwnerID(user.Avatar, user.UserID);
            if (predicate(parentInfo))
            {
                allItems.Add(new AvatarWithOwnerID(user.Avatar, user.UserID));                
            }

            foreach (var kvp in user.Children)
            {
                var childInfo = new AvatarWithOwnerID(kvp.Value.Avatar, kvp.Value.ChildID);
                if (predicate(childInfo))
                {
                    allItems.Add(childInfo);
                }
            }


            return allItems;
        }

        /// <summary>
        /// The default record avatar is inserted at index 0 whether or not it has recordings, so
        /// the result is never empty.
        /// </summary>
        public static List<AvatarWithOwnerID> AvatarsWithRecordedSpeechesForItem(ICatalogItem item)
        {
            //here we have to show the adult profile as an option if he has recorded any speeches 
            var parentID = AvatarWithOwnerID.DefaultRecordAvatar();
            var items = AllAvatarsWithPredicate( (AvatarWithOwnerID avatar) => 
            {
                return ContentSpeechRecordHelper.ExistRecordedSpeeches(avatar, item);
            });
            items.Insert(0, parentID);
            return items;
        }
        
        /// <summary>
        /// This searches the guest-filtered list, so for a guest the user's own ID finds nothing.
        /// The first match wins.
        /// </summary>
        public static AvatarWithOwnerID? getAvatarWithOwnerID(int ownerID)
        {
            foreach (var item in AllAvatars())
            {
                if (item.ownerID == ownerID)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the directory's existence counts; an empty directory still returns true.
        /// </summary>
        public static bool ExistRecordedSpeeches(AvatarWithOwnerID avatar, ICatalogItem item)
        {
            var exist = Directory.Exists(AppConfig.GetRecordedSpeechesPath(item, avatar.ownerID));
            return exist;
        }
            
        public static string AvatarListenSelectionTitle()
        {
            var text = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("CONTENT_AUDIO_RECORDING_SELECT_AVATAR_FOR_LISTENING");
            return text;
        }
        
        public static string AvatarRecordSelectionTitle()
        {
            var text = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("CONTENT_AUDIO_RECORDING_SELECT_AVATAR_FOR_RECORDING");
            return text;
        }
    }
}
