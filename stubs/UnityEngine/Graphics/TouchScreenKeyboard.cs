// Stand-in for UnityEngine (device): TouchScreenKeyboard, an on-screen keyboard whose text and status the host or a test sets.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }

    public partial class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        /// <summary>
        /// Always true in this stub, whatever the platform; Unity returns false on platforms that
        /// have no on-screen keyboard.
        /// </summary>
        public static bool isSupported { get { return true; } }
        public static TouchScreenKeyboard current { get; private set; }
        public static bool visible { get { return current != null && current.active; } }

        public string text { get; set; }
        public Status status { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public bool done { get { return status == Status.Done; } }
        public int characterLimit { get; set; }

        bool m_Active;
        public bool active
        {
            get { return m_Active; }
            set { m_Active = value; if (!value && status == Status.Visible) status = Status.LostFocus; if (!value && current == this) current = null; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            if (current != null) current.active = false;
            current = new TouchScreenKeyboard { text = text ?? string.Empty, type = keyboardType, status = Status.Visible, characterLimit = characterLimit, m_Active = true };
            return current;
        }
    }
}
