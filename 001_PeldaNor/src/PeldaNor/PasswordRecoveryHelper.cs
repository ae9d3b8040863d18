/*
 * Password recovery form. Each enable clears the email field and hides the send button, which
 * shows only while the text passes MailValidator.IsEmail. OnClick passes any non-empty text to the
 * login renderer without checking it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class PasswordRecoveryHelper : MonoBehaviour
    {
        public LoginRenderer Renderer;
        public InputField EmailField;

        public Button SendButton;

        void OnEnable()
        {
            EmailField.text = "";
            SendButton.gameObject.SetActive(false);
        }

        public void OnEmailFieldChange()
        {
            if (MailValidator.IsEmail(EmailField.text))
            {
                SendButton.gameObject.SetActive(true);
            }
            else
            {
                SendButton.gameObject.SetActive(false);
            }
        }

        public void OnClick()
        {
            string email = EmailField.text;

            if (!string.IsNullOrEmpty(email))
            {
                Renderer.RecoverPassword(email);
            }
        }

    }
}
