/*
 * Opens the privacy policy URL for the current user's language when the attached button is
 * clicked, then makes the button non-interactive for three seconds.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PrivacyPolicyBtnRenderer : MonoBehaviour {
    private Button _Button;

    void Start() {
        _Button = this.GetComponent<Button>();
        _Button.onClick.AddListener(OpenPrivacyPolicy);
    }

    public void OpenPrivacyPolicy() {
        DisableButtonTemporarly();
        ShowWebView(AppConfig.GetPrivacyPolicyURL(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.GetLanguageCode));
    }

    private void DisableButtonTemporarly() {
        _Button.interactable = false;
        // Invoke finds the method by its name string, so renaming EnableButton would leave the
        // button disabled.
        Invoke("EnableButton", 3f);
    }

    private void EnableButton() {
        _Button.interactable = true;
    }

    private void ShowWebView(string url)
    {
        Application.OpenURL(AppConfig.GetPrivacyPolicyURL(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.GetLanguageCode));
    }
}
