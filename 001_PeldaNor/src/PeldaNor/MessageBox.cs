/*
 * A single modal box that hosts one content type at a time: a text message, a password
 * confirmation, a date, slider, country or gender picker. Each Show method returns at once if a
 * box is already Active, prepares its content and passes on to Show, which turns on the block
 * panel, fades it in, starts the animators, registers the callbacks and shows only the matching
 * content. Apply builds a payload by Type and passes it to the apply callback; Cancel calls the
 * cancel callback. Both hide the box and clear the callbacks. ShowMessage wraps this as a
 * coroutine whose last yielded value is the result.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

namespace PeldaNor
{
    /// <summary>
    /// Type chooses both the visible content and the payload that Apply builds.
    /// </summary>
    public enum MessageBoxType
    {
        PasswordedConfirmation,
    	Text,
    	DatePicker,
    	Slider,
    	SliderTime,
    	CountryPicker,
        GenderPicker
    }

    /// <summary>
    /// The payload is a DateTime, the slider value, a Country or a Gender; it is null for Text and
    /// PasswordedConfirmation.
    /// </summary>
    public delegate void MessageBoxCallback(object payload);
    public delegate void MessageBoxCancelCallback();

    [Prefab("Prefabs/MessageBox")]
    public class MessageBox : UnitySingleton<MessageBox> 
    {
    	/// <summary>
    	/// ShowMessage yields this as its last value; when cancelled, confirmed is false and
    	/// payload is null.
    	/// </summary>
    	public class MessageBoxResult
    	{
    		public object payload;
    		public bool confirmed;
    	}

    	public Text TextTitle;
    	public Text TextMessage;

    	// Date picker
    	public DatePicker DatePicker;
        public DatePicker DatePickerUS;

    	// Slider to pickup a value
    	public SliderControl SliderControl;

    	public CountryScrollPicker CountryPicker;

    	public GenderControl GenderControl;

        public GameObject ConfirmationBox;
        public Text ConfirmationErrorText;
        public Text ConfirmationText;
        public InputField PasswordField;

    	public Image BlockPanel;

    	public Canvas Canvas;

        public GameObject CancelButton;
    	
    	public Animator BoxAnimator;
        public Animator ContentAnimator;

        /// <summary>
        /// The code is compared case-insensitively with three values. It is read again on every
        /// access, in Show and in Apply, to pick which date picker is used.
        /// </summary>
        private bool IsCountryUS
        {
            get
            {
                string code = FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CurrentCountryCode;
                return code.Equals("us", System.StringComparison.OrdinalIgnoreCase) || code.Equals("usa", System.StringComparison.OrdinalIgnoreCase) || code.Equals("22415", System.StringComparison.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// Show removes a callback before adding it, so the same delegate is never registered
        /// twice. Apply and Cancel null both events.
        /// </summary>
        private event MessageBoxCallback m_ApplyCallback;
    	private event MessageBoxCancelCallback m_CancelCallback;

        /// <summary>
        /// The change in block panel alpha per frame during a fade.
        /// </summary>
        public float AlfaStep = 0.05f;
        public bool Active { get; private set; }
        public MessageBoxType Type { get; private set; }

        void Start()
        {
            // A box that is not shown starts hidden, with both animators in their Hidden state.
            if (!Active)
            {
                gameObject.SetActive(false);
                BoxAnimator.SetBool("Hidden", true);
                ContentAnimator.SetBool("Hidden", true);
            }
        }

        public void ShowConfirmation(string title, string msg, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
        {
            if (Active)
                return;
            TextHelper.SetText(ConfirmationText, msg);
            // The password and error text are cleared so that input from an earlier prompt does
            // not remain.
            PasswordField.text = "";
            ConfirmationErrorText.text = "";
            Show(MessageBoxType.PasswordedConfirmation, title, callback, cancelCallback);
        }

    	/// <summary>
    	/// Run as a coroutine and read its final Current value as the MessageBoxResult. If a box is
    	/// already active it ends without yielding a result.
    	/// </summary>
    	public IEnumerator ShowMessage(string title, string msg, bool yesno = false)
    	{
            if (Active)
                yield break;
             TextHelper.SetText(TextMessage, msg);
            CancelButton.SetActive(yesno);
            MessageBoxResult result = null;
            // Only these internal callbacks are registered; they set result, which the loop below
            // polls once per frame.
            Show(MessageBoxType.Text, title, 
                (payload) =>
                {
                    result = new MessageBoxResult();
                    result.confirmed = true;
                    result.payload = payload;
                },
                () => {
                    result = new MessageBoxResult();
                    result.confirmed = false;
                });
            while(result == null)
            {
                yield return null;
            }
            yield return result;
        }

        public void ShowMessageAsync(string title, string msg, bool yesno = false, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
        {
            if (Active)
                return;
            TextHelper.SetText(TextMessage, msg);
            CancelButton.SetActive(yesno);
            Show(MessageBoxType.Text, title,callback,cancelCallback);
        }

        public void ShowDatePicker(string title, System.DateTime date, int maxYear, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
        {
            if (Active)
                return;
            if (IsCountryUS)
            {
                DatePickerUS.SetDate(date, maxYear);
            }
            else
            {
                DatePicker.SetDate(date, maxYear);
            }
            // Only the picker matching IsCountryUS was seeded; Show and Apply pick the same one by
            // the same check.
            Show(MessageBoxType.DatePicker, title, callback, cancelCallback);
        }


    	public void ShowSlider(string title, float min, float max, float value, bool wholeNumbers, string format, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
    	{
    		if (Active)
    			return;
    		SliderControl.Initialize(min, max, value, wholeNumbers, format);
    		Show(MessageBoxType.Slider, title, callback, cancelCallback);
    	}

    	public void ShowCountryPicker(string title, List<Country> cList, int cID, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
    	{
    		if (Active)
    			return;
    		CountryPicker.SetData(cList, cID);
    		Show(MessageBoxType.CountryPicker, title, callback, cancelCallback);
    	}

    	public void ShowGenderPicker(string title, Gender gender, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
    	{
    		if (Active)
    			return;
    		GenderControl.SetGender(gender);
    		Show(MessageBoxType.GenderPicker, title, callback, cancelCallback);
    	}

        /// <summary>
        /// Its Active check repeats the callers' check, so a second request made while a box is
        /// open is dropped.
        /// </summary>
        private void Show(MessageBoxType type, string title, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
        {
            if (Active)
                return;
    		Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Active = true;
            gameObject.SetActive(true);
            BlockPanel.gameObject.SetActive(true);
            // The block panel fades in from alpha 0 until it reaches about 0.196.
            StartCoroutine(Fade(AlfaStep, 0f));

            BoxAnimator.SetBool("Hidden", false);
            ContentAnimator.SetBool("Hidden", false);

            m_ApplyCallback -= callback;
            m_ApplyCallback += callback;

            m_CancelCallback -= cancelCallback;
            m_CancelCallback += cancelCallback;

            Type = type;

            TextHelper.SetText(TextTitle, title);

            // Each case turns off the other content and turns on its own. The Text case leaves
            // CancelButton as ShowMessage or ShowMessageAsync set it from yesno.
            switch (type)
            {
                case MessageBoxType.PasswordedConfirmation:
                    DatePicker.gameObject.SetActive(false);
                    DatePickerUS.gameObject.SetActive(false);
                    SliderControl.gameObject.SetActive(false);
                    CountryPicker.gameObject.SetActive(false);
                    GenderControl.gameObject.SetActive(false);
                    TextMessage.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(true);
                    CancelButton.SetActive(true);
                        break;

                case MessageBoxType.Text:
                    DatePicker.gameObject.SetActive(false);
                    DatePickerUS.gameObject.SetActive(false);
                    SliderControl.gameObject.SetActive(false);
                    CountryPicker.gameObject.SetActive(false);
                    GenderControl.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(false);
                    TextMessage.gameObject.SetActive(true);
                    break;

                case MessageBoxType.DatePicker:
                    TextMessage.gameObject.SetActive(false);
                    SliderControl.gameObject.SetActive(false);
                    CountryPicker.gameObject.SetActive(false);
                    GenderControl.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(false);
                    DatePicker.gameObject.SetActive(!IsCountryUS);
                    DatePickerUS.gameObject.SetActive(IsCountryUS);
                    CancelButton.SetActive(true);
                    break;

                case MessageBoxType.Slider:
                    DatePicker.gameObject.SetActive(false);
                    DatePickerUS.gameObject.SetActive(false);
                    TextMessage.gameObject.SetActive(false);
                    CountryPicker.gameObject.SetActive(false);
                    GenderControl.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(false);
                    SliderControl.gameObject.SetActive(true);
                    CancelButton.SetActive(true);
                    break;

                case MessageBoxType.CountryPicker:
                    DatePicker.gameObject.SetActive(false);
                    DatePickerUS.gameObject.SetActive(false);
                    TextMessage.gameObject.SetActive(false);
                    SliderControl.gameObject.SetActive(false);
                    GenderControl.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(false);
                    CountryPicker.gameObject.SetActive(true);
                    CancelButton.SetActive(true);
                    break;
    		
    			case MessageBoxType.GenderPicker:
    				DatePicker.gameObject.SetActive(false);
                    DatePickerUS.gameObject.SetActive(false);
    				TextMessage.gameObject.SetActive(false);
    				SliderControl.gameObject.SetActive(false);
    				CountryPicker.gameObject.SetActive(false);
                    ConfirmationBox.SetActive(false);
                    GenderControl.gameObject.SetActive(true);
                    CancelButton.SetActive(true);
    				break;
            }
        }
    	
    	/// <summary>
    	/// A wrong password returns early, so the box stays open and its callbacks stay registered
    	/// for another try.
    	/// </summary>
    	public void Apply()
    	{
    		if (m_ApplyCallback != null)
    		{
    			object payload = null;
    			switch (Type)
    			{
    				case MessageBoxType.DatePicker:
                            payload = IsCountryUS ? DatePickerUS.GetDate() : DatePicker.GetDate();
    						break;
    				
    				case MessageBoxType.Slider:
    					
    					payload = SliderControl.GetValue();
    					break;

    				case MessageBoxType.CountryPicker:
    					payload = CountryPicker.GetSelection();
    					break;
    				
    				case MessageBoxType.GenderPicker:
    					payload = GenderControl.GetGender();
    					break;

                    case MessageBoxType.PasswordedConfirmation:
                        // The MD5 hash of the typed password is compared with the stored Password
                        // value.
                        if (!ServiceManager.ToMD5Hash(PasswordField.text).Equals(FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Password))
                        {
                            TextHelper.SetText(ConfirmationErrorText, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_MESSAGE_WRONG_PASSWORD"));
                            PasswordField.text = "";
                            // The error message is cleared again after three seconds.
                            StartCoroutine(ClearErrorText());
                            return;
                        }
                        break;
                    }

    			// The payload is built before this call, while the content still holds the user's
    			// choice.
    			m_ApplyCallback(payload);
    			m_ApplyCallback = null;
    		}
            BoxAnimator.SetBool("Hidden", true);
            ContentAnimator.SetBool("Hidden", true);
            // The fade-out starts at 50/255, about 0.196, where the fade-in stopped, and turns off
            // the block panel when it finishes.
            StartCoroutine(Fade(-AlfaStep, 50f, true));
    		// Active is cleared before the animations end, so a new box can be requested during
    		// the fade-out.
    		Active = false;
    		m_ApplyCallback = null;
            m_CancelCallback = null;
        }

        private IEnumerator ClearErrorText()
        {
            yield return new WaitForSeconds(3f);
            ConfirmationErrorText.text = "";
        }

    	/// <summary>
    	/// The apply callback is dropped first, and the cancel callback runs after Active is false,
    	/// so it can open another box.
    	/// </summary>
    	public void Cancel()
    	{
    		m_ApplyCallback = null;
    		BoxAnimator.SetBool("Hidden", true);
            ContentAnimator.SetBool("Hidden", true);
            StartCoroutine(Fade(-AlfaStep, 50f, true));
    		Active = false;
    		if (m_CancelCallback != null)
    		{
    			m_CancelCallback();
    			m_CancelCallback = null;
    		}
    	}

        /// <summary>
        /// Alpha is set before each frame wait and tested after it. With step 0.05 from 0, alpha
        /// goes 0.05, 0.10, 0.15, 0.20 and stops there because 0.20 &gt;= 0.196. A step of 0 skips
        /// the loop.
        /// </summary>
        private IEnumerator Fade(float step, float start, bool deactivate = false)
        {
            if (step != 0)
            {
                float a = start/255f;
                while (1 == 1)
                {
                    a += step;
                    Color content = BlockPanel.color;
                    content.a = a;
                    BlockPanel.color = content;

                    yield return new WaitForEndOfFrame();

                    if (step > 0f && a >= 0.196f)
                        break;
                    else if (step < 0f && a <= 0 )
                        break;
                }
            }
            if (deactivate)
    			BlockPanel.gameObject.SetActive(false);
        }

    }
}
