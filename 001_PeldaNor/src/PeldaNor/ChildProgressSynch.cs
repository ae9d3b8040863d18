/*
 * Sends the current child's progress to the server when it is marked dirty, the user is not a
 * guest and there is internet. Start fetches the avatar list. StartSynch finds the child's avatar
 * in that list by portrait path, unlocks it if needed, clears the dirty flag, builds the update
 * JSON and starts Synch to send it. A failed fetch is ignored, so the flag stays set.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using PeldaNor;
using System;

namespace PeldaNor
{

    public class ChildProgressSynch : MonoBehaviour
    {

        void Start()
        {
            if (!UserManagerStore.Instance.CurrentUser.IsGuest && UserManagerStore.Instance.CurrentChild.CurrentProgress.Dirty && UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                DataFetcher<List<AvatarInfo>> fetcher = new DataFetcher<List<AvatarInfo>>();
                fetcher.Fetch(ServiceManager.Instance.LinkList[APIEndpoint.AVATAR_LIST]
                    , new AvatarParser()
                    , new UnityEngine.Events.UnityAction<IParse<List<AvatarInfo>>>(StartSynch)
                    , new MKExternal.FailureCallback((e)=>{}));
            }
          
        }

        void Update()
        {

        }

        /// <summary>
        /// Sends the update for the current child and waits for it to finish; the response is not
        /// examined.
        /// </summary>
        private IEnumerator Synch(string json)
        {
            SvUpdateAvatar service = new SvUpdateAvatar(UserManagerStore.Instance.CurrentUser.Locale.ToString(), UserManagerStore.Instance.CurrentChild.ChildID, json);
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(service));
            yield return routine.coroutine;
        }

        private void StartSynch(IParse<List<AvatarInfo>> parser)
        {
            AvatarInfo avatar = null;
            List<AvatarInfo> all = parser.Result;

            //Update avatar

            Child child = UserManagerStore.Instance.CurrentChild;
            // Collapses the doubled slash so the path can match list entries, e.g. "s3//a.png"
            // becomes "s3/a.png".
            string imagePortrait = child.Avatar.ImgPortrait.Replace("s3//", "s3/"); //API Bug

            if (!string.IsNullOrEmpty(imagePortrait))
            {
                // The first entry whose portrait contains the path wins. With no match, the method
                // returns below and progress stays dirty.
                for (int i = 0; i < all.Count; i++)
                {
                    if (all[i].AvatarPortrait.Contains(imagePortrait))
                    {
                        avatar = all[i];
                        break;
                    }
                }
            }

            if (avatar != null && !child.CurrentProgress.IsAvatarUnlocked(avatar))
            {
                child.CurrentProgress.UnlockAvatar(avatar);
            }

            if (avatar == null)
            {
                return;
            }

            // Send request
            {
                int avatarId = avatar.AvatarID;
                Child currChild = UserManagerStore.Instance.CurrentChild;
                // Cleared before the request is sent, and not set again whatever the request's
                // outcome.
                currChild.CurrentProgress.Dirty = false;
                string json = Child.GetUpdateJson(currChild.Avatar.Name, currChild.Gender, currChild.Birthday, avatarId, currChild.CurrentProgress.CurrentStarCount, currChild.CurrentProgress.UnlockedCreatorDrawingNames, currChild.CurrentProgress.UnlockedAvatarImages);
                StartCoroutine(Synch(json));
            }

        }
    }
}
