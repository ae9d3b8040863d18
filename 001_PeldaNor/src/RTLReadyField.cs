/*
 * When RTLEnabled is set, reverses the on-screen keyboard's text once, on the frame after the
 * field gains focus; otherwise it behaves as a plain InputField.
 */
using UnityEngine;
using UnityEngine.UI;

public class RTLReadyField : InputField
{
    public bool RTLEnabled { get; set; }

    bool _NextUpdate;

    protected override void LateUpdate()
    {
        if (RTLEnabled)
        {
            // The flag set below is used here a frame later, so the reversal happens once per
            // focus gain.
            if (_NextUpdate && m_Keyboard != null)
            {
                if (!string.IsNullOrEmpty(m_Keyboard.text))
                    m_Keyboard.text = Reverse(m_Keyboard.text);

                _NextUpdate = false;
            }

            // Focus is read before base.LateUpdate so that a focus change made there can be
            // detected.
            var focused = isFocused;

            base.LateUpdate();

            if (isFocused && isFocused != focused)
                _NextUpdate = true;
        }
        else
        {
            base.LateUpdate();
        }
    }

    /// <summary>
    /// Reverses the characters in order, for example "abc" gives "cba".
    /// </summary>
    public static string Reverse(string s)
    {
        char[] charArray = s.ToCharArray();
        System.Array.Reverse(charArray);
        return new string(charArray);
    }


}
