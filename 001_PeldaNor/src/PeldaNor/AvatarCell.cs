/*
 * Scroller cell that shows one child's avatar and acts on it when clicked. SetData binds a Child,
 * loads the portrait and name, and sets the animator's "Delete_edit" flag. Clicking does one of
 * three things: it calls a caller-supplied OnClickAction, it opens the avatar editor for that
 * child, or, in delete mode, it confirms and then runs a delete request. A successful delete
 * reaches the rest of the app only through the MK_USR_DEL_AVATAR dispatch.
 */
using PeldaNor.Cache;
using UnityEngine;
using UnityEngine.UI;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace PeldaNor
{
    public class AvatarCell : EnhancedScrollerCellView
    {
        public Image ImgPortrait;
        public Text TextName;
        public Animator AvatarAnimator;
        public Child Child { get; private set; }
        public UnityAction<AvatarCell> OnClickAction;
        private bool m_DeleteMode;
        /// <summary>
        /// Each call resets the cell's state, which matters because cells are reused for other
        /// children. The portrait alpha is set back to 1 because Clear zeroes it. Any LayoutElement
        /// gets a 250×250 minimum.
        /// </summary>
        public void SetData(Child child, bool isDelMode = false)
        {
            m_DeleteMode = isDelMode;
            Child = child;
            SetImgAlfa(1f);
            ImageHelper.LoadSpriteIntoImage(ImgPortrait, child.Avatar.ImgPortrait);
            TextName.text = TextHelper.SetText(child.Avatar.Name);
            AvatarAnimator.SetBool("Delete_edit", m_DeleteMode);
            LayoutElement le = this.GetComponent<LayoutElement>();
            if(le != null)
            {
                le.minWidth = 250;
                le.minHeight = 250;
            }
        }

        /// <summary>
        /// Runs the base SetData first, which writes 250, and then overwrites the minimum with
        /// size. For example, size 180 leaves minWidth and minHeight at 180.
        /// </summary>
        public void SetData(Child child, float size, bool isDelMode = false)
        {
            SetData(child, isDelMode);
            LayoutElement le = this.GetComponent<LayoutElement>();
            if (le != null)
            {
                le.minWidth = size;
                le.minHeight = size;
            }
        }

        public void SetDeleteMode(bool isDelMode)
        {
            m_DeleteMode = isDelMode;
            AvatarAnimator.SetBool("Delete_edit", m_DeleteMode);
        }
        /// <summary>
        /// Hides the portrait through alpha and drops the delete flag, but does not reset the
        /// animator's "Delete_edit" bool. The next SetData or SetDeleteMode sets that bool.
        /// </summary>
        public void Clear()
        {
            SetImgAlfa(0f);
            TextName.text = "";
            m_DeleteMode = false;
        }
        private void SetImgAlfa(float alfa)
        {
            Color auxColor = ImgPortrait.color;
            auxColor.a = alfa;
            ImgPortrait.color = auxColor;
        }

        public void OnClick() {
            // A custom OnClickAction takes precedence and fully replaces both the editor and the
            // delete behaviour.
            if (OnClickAction != null)
            {
                OnClickAction(this);
                return;
            }

            if (!m_DeleteMode) {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_VIEW_AVATAREDITOR() { Child = Child });
            }
            else
            {
                if (MessageBox.Instance.Active)
                    return;
                // Deletion is refused when the current user has exactly one child, so the last
                // remaining avatar cannot be removed from here.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children.Count == 1)
                {
                    return;
                }

                MessageBox.Instance.ShowConfirmation(MKLanguageManager.Instance.GetTextValue("PARENTAL_CONTROL_DELETE_AVATAR"),
                                                     MKLanguageManager.Instance.GetTextValue("PARENTAL_CONTROL_DELETE_AVATAR_MESSAGE"), 
                                                     (a) => { StartCoroutine(StartAvatarDelete()); });
            }
        }

        /// <summary>
        /// Sends the delete request with the current user's locale and this child's ID, and waits
        /// for it through the coroutine wrapper. Only response code 200 counts as success. Any
        /// other code shows the generic network error and dispatches nothing.
        /// </summary>
        private System.Collections.IEnumerator StartAvatarDelete()
        {
            SvDeleteAvatar service = new SvDeleteAvatar(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), Child.ChildID);
            Coroutine<IServiceRequest> rInfo = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(service));
            yield return rInfo.coroutine;
            if (rInfo.Value.ResponseCode == 200)
            {
                // MK_USR_DEL_AVATAR is dispatched from the message box callback, so other
                // listeners hear about the removal only after the user dismisses the confirmation.
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("SETTINGS_CONTACTS_MESSAGE_AVATAR_DELETED"), false, (a) => { FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_DEL_AVATAR() { Child = Child }); });

            }
            else
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null);
            }

        }
    }
}
