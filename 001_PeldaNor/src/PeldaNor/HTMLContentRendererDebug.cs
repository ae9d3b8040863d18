using UnityEngine;
using System.Collections;
using System.IO;

namespace PeldaNor
{
  public class HTMLContentRendererDebug : MonoBehaviour
  {

    public UniWebView webview;

    void Start ()
    {
      // Registers http as a message scheme, so UniWebView reports http navigations through
      // OnReceivedMessage instead of loading them.
      webview.AddUrlScheme ("http");

      webview.OnReceivedMessage += Webview_OnReceivedMessage;
      webview.OnLoadBegin += (UniWebView webView, string loadingUrl) => {
        this.Log ("On load begin " + loadingUrl);
      };
      webview.OnLoadComplete += (UniWebView webView, bool success, string loadingUrl) => {
        this.Log ("On load complete " + success);
      };
    }

    void Webview_OnReceivedMessage (UniWebView webView, UniWebViewMessage message)
    {
      this.Log ("Received a message from native");
      this.Log (message.rawMessage);
      this.Log (message.path);

      if (message.path == "close") {
        CloseWebView ();
      } else if (message.path == "contentshowbuttons") {
        ShowButtons ();
      }
    }

    void CloseWebView ()
    {
      webview.Hide ();
    }

    IEnumerator InjectBundledResourcesToHtmlContent (string htmlContentPath)
    {
      string peldaNorInjectedResourcesFolderPath = htmlContentPath + "/res_peldanor";
      Directory.CreateDirectory (peldaNorInjectedResourcesFolderPath);

      yield return StartCoroutine (
        CopyFileFromStreamingAssets ("/html_inject_resources/close_button.png", peldaNorInjectedResourcesFolderPath)
      );
    }

    IEnumerator InjectPeldaNorJavascriptIntoHTMLFile (string htmlContentPath)
    {
      string htmlIndexFilePath = htmlContentPath + "/index.html";
      string htmlContent       = File.ReadAllText (htmlIndexFilePath);

      // If index.html already mentions peldanor.js, the whole step is skipped, so running it again
      // adds no second script tag.
      if (htmlContent.IndexOf ("peldanor.js") == -1) {
        string peldaNorInjectedScriptsFolderPath = htmlContentPath + "/src_peldanor";
        Directory.CreateDirectory (peldaNorInjectedScriptsFolderPath);

        yield return StartCoroutine (
          CopyFileFromStreamingAssets ("/html_inject_resources/peldanor.js", peldaNorInjectedScriptsFolderPath)
        );

        // The script tag goes before every </body> occurrence, and its src is relative to
        // index.html.
        htmlContent = htmlContent.Replace ("</body>", "<script src=\"src_peldanor/peldanor.js\" /></body>");
        File.WriteAllText (htmlIndexFilePath, htmlContent);
      }
    }

    IEnumerator CopyFileFromStreamingAssets (string fileStreamingAssetsRelativePath, string destinationPath)
    {
      // The last path segment becomes the destination file name. Example:
      // /html_inject_resources/peldanor.js becomes peldanor.js.
      string[] components = fileStreamingAssetsRelativePath.Split (new char[] { '/' });
      string fileName = components[components.Length - 1];

      WWW www = new WWW ((Application.streamingAssetsPath.Contains ("://") ? "" : "file://") + Application.streamingAssetsPath + fileStreamingAssetsRelativePath);
      yield return www;

      File.WriteAllBytes (destinationPath + "/" + fileName, www.bytes);
    }

    void ShowButtons ()
    {
    }
  }

}
