/*
 * On Start, loads a bundled test HTML page from StreamingAssets into a UniWebView, then logs load
 * begin, load completion and each message the page sends.
 */
using UnityEngine;

public class UniWebViewControllerDebug : MonoBehaviour {

    public UniWebView webview;

    void Start () {
        // With http treated as a message scheme, the page can reach Unity through
        // OnReceivedMessage.
        webview.AddUrlScheme ("http");
        webview.Load (Application.streamingAssetsPath + "/html_test_content/index.html");
        webview.OnReceivedMessage += Webview_OnReceivedMessage;
        webview.OnLoadBegin += (UniWebView webView, string loadingUrl) => {
            this.Log ("On load begin " + loadingUrl);
        };
        webview.OnLoadComplete += (UniWebView webView, bool success, string loadingUrl) => {
            this.Log ("On load complete " + success);
        };
    }

    void Webview_OnReceivedMessage (UniWebView webView, UniWebViewMessage message) {
        this.Log ("Received a message from native");
        this.Log (message.rawMessage);
    }

    void Update () {

    }
}
