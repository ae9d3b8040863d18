/*
 * Drives the screen for creating a new child avatar or editing an existing one. Refresh fills the
 * form from the store only in the two avatar-edit render states: it copies the child's name,
 * gender, birthday and portrait into the fields and fills the scroller with unlocked avatars. The
 * gender and birthday pickers write only to the local m_Gender and m_Birthday. ApplyChanges
 * validates the form, builds the update JSON and starts either the create-then-update coroutine or
 * the update coroutine, each wrapped in a screen lock. Only after a successful response does
 * UpdateChild copy the local values into the Child object, before a Flux action is dispatched.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;
using PeldaNor;
using System.Collections.Generic;

/// <summary>
/// This class is responsible for Creating and editing avatars.
/// At contstruction it sets information from AttuserManagerStore and stores it locally 
/// until ok button is is pushed.  At that point it will update child with new information
/// create avatar, and call update avatar.
/// It creates new user childs.
/// </summary>
namespace Flux
{
    public class AvatarEditRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Enabled at the end of Refresh with Root and the placeholder's Canvas.
        /// </summary>
        public InputScreenSlider InputScreenSlider;
        public GameObject Placeholder;
        public RectTransform Root;

        public AvatarListScroller AvatarScroller;
        public InputField NameField;
        public Text GenderField;
        public Text BirthdayField;
        public Button CancelButton;
        
        public Text Title;
        public Text Warning;
        public Text NameText;

        public Animator NameAnimator;
        public Animator BirthdayAnimator;
        public Animator GenderAnimator;
        
        /// <summary>
        /// Guards OnDestroy so the observer registered in Start is removed only once.
        /// </summary>
        private bool m_Uregistered = false;
        
        //--- Edit Area
        private Child m_Child;
        /// <summary>
        /// True when Refresh built the child itself, which makes ApplyChanges create it on the
        /// server instead of only updating it.
        /// </summary>
        private bool m_NewChild;

        //local information sets.  hold onto it until they hit save
        private string m_Gender;
        /// <summary>
        /// Birthday as Unix time in seconds, matching EpochConverter.FromUnixTime and FromDateTime;
        /// zero or less means the picker has no date to start from.
        /// </summary>
        private int m_Birthday;

        // Use this for initialization
        void Start()
        {
            // Paired with the unregister in OnDestroy.
            UserManagerStore.Instance.RegisterObserver(this);
        }
        
        void Update()
        {
            // The Escape key is only acted on in the two avatar-edit states, so this screen
            // ignores it while another screen is showing.
            if (Input.GetKeyDown (KeyCode.Escape)) 
            {
                //the avatar creation menu is only acceptable when in adult or child avatar creation
                if(UserManagerStore.Instance.RenderState == UserManagerRenderState.AvatarEdit || 
                    UserManagerStore.Instance.RenderState == UserManagerRenderState.ChildAvatarEdit)
                {
                    ProcessBackButton();
                }
            }
        }

        public void OnNameChanged(string value)
        {
            // Mirrors each edit of the input field into the separate display Text through
            // TextHelper.
            string tempValue = TextHelper.SetText(value);
            NameText.text = tempValue;
        }

        #region FluxRefresh
        /// <summary>
        /// When refreshing, first make sure we have a valid start state since this 
        /// menu can be reached in different ways.  if child information is not available,
        /// create an empty child
        /// </summary>
        /// <param name="evt">Evt.</param>
        public override void Refresh( IFluxEvent refreshEvent ) 
        {
            //--- Only refresh Settings state if in render state limits
            UserManagerStore store = UserManagerStore.Instance;
            // Any other render state hides the screen and stops, leaving the fields and m_Child
            // from the last refresh untouched.
            if(store.RenderState != UserManagerRenderState.AvatarEdit &&
               store.RenderState != UserManagerRenderState.ChildAvatarEdit)
            {
                Placeholder.SetActive(false);
                return;
            }
            
            //if this menu was derived from guest area, Force user to login!!!!!!!
            if(UserManagerStore.Instance.CurrentUser != null
               && UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                // A guest user is sent to the catalog instead, and the form is left unchanged.
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
                return;
            }
            
            //update Primary locks
            GenderField.text = string.Empty;
            NameField.text = string.Empty;
            BirthdayField.text = string.Empty;
            
            // In child edit mode the store's current child is always edited and never created.
            if(store.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                //only child mode is set in this state.  Cannot create childs in this state
                m_Child = store.CurrentChild;
                m_NewChild = false;
            }
            else
            {
                //child mode is either null or set for avatar creation
                m_Child = store.ChildEdit;
                m_NewChild = false;
                
                // With no child set for editing in adult mode, a new Child is made for the current
                // user and flagged as new for ApplyChanges.
                if(m_Child == null)
                {
                    //child is null, create new child for Adult.
                    m_NewChild = true;
                    m_Child = new Child(store.CurrentUser);
                }
            }
            
            // The store decides whether leaving without saving is allowed; ProcessBackButton reads
            // the same flag.
            CancelButton.interactable = store.AvatarEditCanCancel;
            NameField.text = m_Child.Avatar.Name;
            NameText.text = TextHelper.SetText(m_Child.Avatar.Name);
            // Gender and birthday are copied into locals so the pickers can change them without
            // touching the child until a save succeeds.
            m_Gender = m_Child.Gender;
            m_Birthday = m_Child.Birthday;

            if(store.AvatarList != null)
            {
                //if child image is not set, set it to first image
                if(string.IsNullOrEmpty(m_Child.Avatar.ImgPortrait))
                {
                    // A child with no portrait takes all three images from the first entry of the
                    // avatar list.
                    m_Child.Avatar.ImgPortrait = store.AvatarList[0].AvatarPortrait;  
                    m_Child.Avatar.ImgSleep = store.AvatarList[0].AvatarSleep;
                    m_Child.Avatar.ImgWink = store.AvatarList[0].AvatarWink;
                }

                // Collects the AvatarInfo entries whose IDs appear in the child's unlocked list;
                // IDs with no match in the store list are dropped.
                List<AvatarInfo> unlockedAvatars = new List<AvatarInfo>();

                //first access all the avatars already unlocked by the user.
                for( int i=0 ; i<m_Child.AProgress.UnlockedAvatarImages.Count ; ++i )
                {
                    AvatarInfo nfo = store.AvatarList.Find( x => x.AvatarID == m_Child.AProgress.UnlockedAvatarImages[i]);
                    if( nfo != null )
                    {
                        unlockedAvatars.Add( nfo );
                    }
                }

                // Takes the run of digits before the any-character-plus-".png" ending of the
                // portrait path, for example "12a.png" from "avatar12a.png", and uses it to find
                // the matching entry in the store's avatar list.
                Regex rgx = new Regex("\\d+(.\\.png)");
                string image = rgx.Match(m_Child.Avatar.ImgPortrait).Value;

                AvatarInfo infoCurr = store.AvatarList.Find( x => x.AvatarPortrait.Contains(image));
                // If the child's current portrait is not already unlocked, it is unlocked and
                // saved so the scroller can show it as selectable.
                if(!unlockedAvatars.Contains(infoCurr) && infoCurr != null)
                {
                    m_Child.AProgress.UnlockAvatar(infoCurr);
                    unlockedAvatars.Add(infoCurr);
                    m_Child.AProgress.Save();
                }

                //use select avatar to set in the scroller
                AvatarScroller.SetData(m_Child.Avatar.ImgPortrait, this, unlockedAvatars);
            }
            
            // The birthday is shown only when positive and only in adult avatar edit mode. It is
            // formatted in the user's culture and title-cased, for example "March 05, 2015".
            if(m_Child.Birthday > 0 && store.RenderState == UserManagerRenderState.AvatarEdit)
            {
                //set birthday
                System.DateTime bDateTime = EpochConverter.FromUnixTime( m_Child.Birthday );
                string bDateString = UserManagerStore.ToTitleCase( bDateTime.ToString( "MMMM dd, yyyy",
                    UserManagerStore.Instance.CurrentUser.CultureInfo ) );
                TextHelper.SetText(BirthdayField, bDateString, true);
            }
            
            // The stored letter is compared without case, so "f" and "F" both show the female
            // label; any other value leaves the field empty.
            if( !string.IsNullOrEmpty(m_Child.Gender) && store.RenderState == UserManagerRenderState.AvatarEdit)
            {
                //select an item to show selected item
                if( m_Child.Gender.Equals("F", System.StringComparison.OrdinalIgnoreCase) )
                {
                    TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"));
                }
                else if( m_Child.Gender.Equals("M", System.StringComparison.OrdinalIgnoreCase) )
                {
                    TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"));
                }
            }
            
            // Child mode hides the birthday and gender rows by deactivating each field's parent
            // object, and adult mode shows them again, since one object serves both modes.
            if(store.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                //in child mode, birthday, genter, and  not visible
                BirthdayField.transform.parent.gameObject.SetActive(false);
                GenderField.transform.parent.gameObject.SetActive(false);
                Warning.text = string.Empty;
            }
            else
            {
                //only show warning in regular mode
                Warning.text = string.Empty;
                BirthdayField.transform.parent.gameObject.SetActive(true);
                GenderField.transform.parent.gameObject.SetActive(true);
            }
            
            // The create-new title appears for a new child or when the first child must be
            // recreated; otherwise it is cleared.
            if(m_NewChild || UserManagerStore.Instance.IsFirstChildInvalid())
            {
                //let user know what state they are in
                TextHelper.SetText(Title, Singleton<MKLanguageManager>.Instance.GetTextValue("LOGIN_SELECT_AVATAR_CREATE_NEW"), true);
            }
            else
            {
                //mod render state
                Title.text = string.Empty;
            }
            
            //check if we are here because we need to recreate a first child:
            if( UserManagerStore.Instance.IsFirstChildInvalid() )
            {
                // When the first child must be recreated, cancelling is not offered. The new child
                // takes its unlocked avatars, images and gender from one of the default user's
                // children, and its star count is that child's count plus 30, so 12 stars become
                // 42.
                CancelButton.gameObject.SetActive(false);
                Debug.LogError( "Adding starts to new child" );
                // Default user to give default stars to new child.
                m_Child.AProgress.OverrideStars( 30 + store.DefaultUser.Children[-1].AProgress.CurrentStarCount );
                m_Child.AProgress.OverrideAvatars( store.DefaultUser.Children[-1].AProgress.UnlockedAvatarImages );

                m_Child.Avatar.ImgPortrait = store.DefaultUser.Children[-1].Avatar.ImgPortrait;  
                m_Child.Avatar.ImgSleep = store.DefaultUser.Children[-1].Avatar.ImgSleep;
                m_Child.Avatar.ImgWink = store.DefaultUser.Children[-1].Avatar.ImgWink;

                m_Child.Gender = store.DefaultUser.Children[-1].Gender;

            }
            else
            {
                // Shown again here because the branch above may have hidden it on an earlier
                // refresh.
                CancelButton.gameObject.SetActive(true);
            }
            
            Placeholder.SetActive(true);
            // Runs after the placeholder is active, passing Root and the placeholder's Canvas.
            InputScreenSlider.Enable(Root, this.Placeholder.GetComponent<Canvas>());
        }
        #endregion
        #region Buttons
        /// <summary>
        /// Handle button event for popup name explanation
        /// </summary>
        public void AvatarNameNotice()
        {
            // Shows the avatar name explanation in a message box with no title.
            Singleton<MessageBox>.Instance.ShowMessageAsync( string.Empty,
                Singleton<MKLanguageManager>.Instance.GetTextValue("Avatar_info_4"), false, null, null );
        }
        
        /// <summary>
        /// Handle button event for Apply Changes
        /// </summary>
        public void ApplyChanges()
        {
            // Taps are ignored while a message box is open.
            if(Singleton<MessageBox>.Instance.Active)
                return;
            
            // Without a selected avatar nothing is sent, and the generic network error is shown.
            if (this.AvatarScroller.SelectedAvatarInfo == null) 
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync( string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null );
                return;
            }
            
            //Make sure we have valid fields
            if( !ValidateFields() )
            {
                return;
            }
            
            //build data for user update
            string updateJson = Child.GetUpdateJson( NameField.text, m_Gender, m_Birthday, 
                this.AvatarScroller.SelectedAvatarInfo.AvatarID );
            
            if(m_NewChild)
            {
                this.StartCoroutine(StartAvatarCreation(updateJson));
            }
            else
            {
                // Existing children are only updated; the flag for a first child to be recreated
                // is passed along with the JSON.
                this.StartCoroutine(StartAvatarUpdate(updateJson, UserManagerStore.Instance.IsFirstChildInvalid()));
            }
        }
        #endregion
        
        /// <summary>
        /// Repeats the ValidateFields checks one second after the error message is closed and sets
        /// the "Invalid" trigger on each animator whose field fails.
        /// </summary>
        private IEnumerator ShowInvalid()
        {
            yield return new WaitForSeconds(1f);
            
            if( string.IsNullOrEmpty( NameField.text ) ||
               !Regex.IsMatch(NameField.text, "^[\\p{L}0-9_]*$") ||
               NameField.text.Length > 10 ||
               NameField.text.Contains(" ")
              )
            {
                // Same name rule as ValidateFields: for example "Ana_7" passes, while "Ana 7" and
                // the 12-character "Alexandrina1" fail.
                NameAnimator.SetTrigger("Invalid");
            }
            
            // Birthday and gender are only checked in adult avatar edit mode, where those rows are
            // visible.
            if( UserManagerStore.Instance.RenderState == UserManagerRenderState.AvatarEdit ) 
            {
                if( m_Birthday < 0 || m_Birthday < UserManagerStore.Instance.CurrentUser.Birthday ) 
                {
                    BirthdayAnimator.SetTrigger( "Invalid" );
                }
                
                if( string.IsNullOrEmpty( m_Gender ) ) 
                {
                    GenderAnimator.SetTrigger( "Invalid" );
                }
            }
        }
        
        /// <summary>
        /// Creates the child on the server, then sends the avatar details for the new ID. The
        /// screen stays locked until the outcome is known, and every branch falls through to the
        /// unlock at the end.
        /// </summary>
        private IEnumerator StartAvatarCreation( string json ) 
        {  
            // Send request
            Coroutine<bool> result = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return result.coroutine;

            // Double quotes in the name are escaped as \" before it goes into the create request.
            SvCreateAvatar request = new SvCreateAvatar(UserManagerStore.Instance.CurrentUser.Locale.ToString(),
                                                        NameField.text.Replace("\"", "\\\""),
                                                        this.AvatarScroller.SelectedAvatarInfo.AvatarID);
            
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(request));
            yield return routine.coroutine;
            
            if (routine.Value.ResponseCode == 200)
            {
                Regex numbers = new Regex(@"\d+");
                // The new child's ID is the first run of digits in the response body, so a body of
                // {"id":42} gives 42.
                int childID = int.Parse(numbers.Match(routine.Value.Body).Value);
                
                m_Child.SetID(childID);
                
                // Update childs avatar info
                SvUpdateAvatar uRequest = new SvUpdateAvatar(UserManagerStore.Instance.CurrentUser.Locale.ToString(),
                                                             m_Child.ChildID, json);

                Coroutine<IServiceRequest> rInfo = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(uRequest));
                yield return rInfo.coroutine;
                
                if (rInfo.Value.ResponseCode == 200)
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty,
                        Singleton<MKLanguageManager>.Instance.GetTextValue("CREATED_AVATAR_MESSAGE"), false, a =>
                        {
                            // The child object and the USR_ADD_AVATAR action wait until the user
                            // closes the success message.
                            this.UpdateChild();

                            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_ADD_AVATAR, m_Child));

                            m_NewChild = false;
                        }, null);
                } 
                else 
                {
                    // Display error message
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null);
                }
            }
            else if (routine.Value.ResponseCode == 466) 
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_AVATAR_CHILD_DUPLICATE"), false, null, null);
            }
            else 
            {
                // Display error message
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null);
            }
            this.StartCoroutine(ToggleScreenlock(false));
        }
        
        /// <summary>
        /// Sends the update for an existing child. After every outcome, success or error, it
        /// unlocks the screen and dispatches USR_CLOSE_EDIT.
        /// </summary>
        private IEnumerator StartAvatarUpdate( string json, bool isFirstChild) 
        {
            Coroutine<bool> tsl = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return tsl.coroutine;
            
            // Update childs avatar info
            SvUpdateAvatar request = new SvUpdateAvatar(UserManagerStore.Instance.CurrentUser.Locale.ToString(),
                                                        m_Child.ChildID, json);
            
            Coroutine<IServiceRequest> rInfo = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(request));
            yield return rInfo.coroutine;
            
            if (rInfo.Value.ResponseCode == 200) 
            {
                //for base screen to refresh  
                this.UpdateChild();
        
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_UPD_AVATAR, m_Child));
            }
            else if (rInfo.Value.ResponseCode == 466) 
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_AVATAR_CHILD_DUPLICATE"), false, null, null);
            }
            else 
            {
                // Display error message
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null);
            }
            this.StartCoroutine(ToggleScreenlock(false));
            FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.USR_CLOSE_EDIT ) );
        }
        
        /// <summary>
        /// Copies the local form values into m_Child; the images change only if the scroller has a
        /// selection.
        /// </summary>
        private void UpdateChild()
        {
            m_Child.Avatar.Name = NameField.text;
            m_Child.Gender = m_Gender;
            m_Child.Birthday = m_Birthday;

            if (this.AvatarScroller.SelectedAvatarInfo != null) 
            {
                m_Child.Avatar.ImgPortrait = this.AvatarScroller.SelectedAvatarInfo.AvatarPortrait;
                m_Child.Avatar.ImgSleep = this.AvatarScroller.SelectedAvatarInfo.AvatarSleep;
                m_Child.Avatar.ImgWink = this.AvatarScroller.SelectedAvatarInfo.AvatarWink;
            }
        }
        #region Locals
        
        /// <summary>
        /// Ignored while a message box is open. The picker starts on the current local gender, and
        /// any value other than "M" or "F" starts it at NONE.
        /// </summary>
        public void PickGender()
        {
            if(Singleton<MessageBox>.Instance.Active)
                return;
            
            Gender value = Gender.NONE;
            if( !string.IsNullOrEmpty(m_Gender) )
            {
                if( m_Gender.Equals("F", System.StringComparison.OrdinalIgnoreCase) )
                {
                    value = Gender.FEMALE;
                }
                else if( m_Gender.Equals("M", System.StringComparison.OrdinalIgnoreCase) )
                {
                    value = Gender.MALE;
                }
            }
            
            Singleton<MessageBox>.Instance.ShowGenderPicker(Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_GENDER"), value, OnGenderCallback, null);
        }
        
        /// <summary>
        /// Maps the picked enum back to the stored letter: NONE clears both the field and m_Gender,
        /// MALE stores "M" and FEMALE stores "F", each with its localized label.
        /// </summary>
        private void OnGenderCallback(System.Object payload)
        {
            Gender result = (Gender)payload;
            switch(result)
            {
            case Gender.NONE:
                GenderField.text = string.Empty;
                m_Gender = string.Empty;
                break;
            case Gender.MALE:
                m_Gender = "M";
                TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"));
                break;
            case Gender.FEMALE:
                m_Gender = "F";
                TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"));
                break;
            }
        }
        
        /// <summary>
        /// Ignored while a message box is open. With no birthday yet, the picker opens one year
        /// before the current UTC date; otherwise on the stored date.
        /// </summary>
        public void SetBirthday()
        {
            if(Singleton<MessageBox>.Instance.Active)
                return;

            System.DateTime value;
            if( m_Birthday <= 0 )
            {
                value = System.DateTime.UtcNow.AddYears(-1);
            }
            else
            {
                value = EpochConverter.FromUnixTime( m_Birthday );
            }
            
            Singleton<MessageBox>.Instance.ShowDatePicker(Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), 
                                                          value, 
                                                          System.DateTime.Now.Year - 1, OnBirthdayCallback, null);
        }
        
        /// <summary>
        /// Shows the picked date in the user's culture and stores it as Unix seconds, truncated to
        /// int.
        /// </summary>
        private void OnBirthdayCallback(System.Object payload)
        {
            System.DateTime result = (System.DateTime)payload;
            string bDateString = UserManagerStore.ToTitleCase( result.ToString( "MMMM dd, yyyy",
                    UserManagerStore.Instance.CurrentUser.CultureInfo ) );
            TextHelper.SetText(BirthdayField, bDateString);
            m_Birthday = (int)EpochConverter.FromDateTime(result);
        }
        #endregion
        // Clean up
        void OnDestroy() 
        {
            if(!m_Uregistered)
            {
                m_Uregistered = true;
                UserManagerStore.Instance.UnregisterObserver(this);
            }
        }
        
        /// <summary>
        /// Does nothing while a message box is open or when the store forbids cancelling. Child
        /// mode returns to the catalog, while adult mode returns to the avatar list.
        /// </summary>
        public void ProcessBackButton()
        {
            if(Singleton<MessageBox>.Instance.Active)
                return;
            
            if(!UserManagerStore.Instance.AvatarEditCanCancel)
                return;
            
            if(UserManagerStore.Instance.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                //if in the child mode, go back to main page and lock out
                FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.OPEN_CATALOG ) );
            }
            else
            {
                FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.USR_VIEW_AVATARS ) );
            }
        }
        
        /// <summary>
        /// User can enter a variety of standard text inputs for this immutable field.
        /// </summary>
        private bool ValidateFields()
        {
            // The name must be non-empty, at most 10 characters, and made only of letters, digits
            // and underscores; spaces are rejected.
            if(string.IsNullOrEmpty( NameField.text ) ||
               !Regex.IsMatch( NameField.text, "^[\\p{L}0-9_]*$" ) ||
               NameField.text.Length > 10 ||
               NameField.text.Contains(" ")
              )
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync( string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("Avatar_info_1") + "\n" + Singleton<MKLanguageManager>.Instance.GetTextValue("Avatar_info_2") + "\n" + Singleton<MKLanguageManager>.Instance.GetTextValue("Avatar_info_3"),
                    false, a => this.StartCoroutine(ShowInvalid()), null );
                return false;
            }
            if( UserManagerStore.Instance.RenderState == UserManagerRenderState.AvatarEdit ) 
            {
                //if new age is before the last age, kill it
                if( m_Birthday < 0 || m_Birthday < UserManagerStore.Instance.CurrentUser.Birthday )
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync( string.Empty,
                        Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_INVALID_JSON"), false, a => this.StartCoroutine(ShowInvalid()), null );
                    return false;
                }
                
            }
            
            return true;
        }
        
        /// <summary>
        /// Turning the lock off when no ScreenlockHelper exists yields false and stops at once.
        /// Otherwise it waits for the instance, toggles it, moves it to z -2 and yields true.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            if(!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }
            
            Coroutine<ScreenlockHelper> result = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return result.coroutine;
            
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0.0f, 0.0f, -2.0f);
            yield return true;
        }
    }
}
