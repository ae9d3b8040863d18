/*
 * Opens the privacy policy for the current user's language and country in a UniWebView, with a
 * toolbar and a loading spinner, when the attached Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaNor;

public class PrivacyPolicyButton : MonoBehaviour
{
    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            OpenPrivacyPolicyURL();
        });

    }

    private void OpenPrivacyPolicyURL()
    {
        var locale = Flux.UserManagerStore.Instance.CurrentUser.Locale;

        ShowWebview(AppConfig.GetPrivacyPolicyURL(locale.LanguageCode, locale.CountryCode));
    }

    private void ShowWebview(string url)
    {
        // Each click adds another UniWebView component to this object. It is shown with a bottom
        // transition before the URL is loaded, because auto-show on load is turned off.
        UniWebView webview = gameObject.AddComponent<UniWebView>();
        webview.autoShowWhenLoadComplete = false;
        webview.toolBarShow = true;
        webview.SetShowSpinnerWhenLoading(true);
        webview.Show(false, UniWebViewTransitionEdge.Bottom, 0.4f, null);
        webview.ShowToolBar(true);
        webview.Load(url);
        webview.SetSpinnerLabelText(string.Empty);
    }

}
