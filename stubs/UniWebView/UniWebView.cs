// Stand-in for UniWebView: a plain web view component (no page is rendered, no script runs); loads, shows and hides report back through its events and callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public partial class UniWebView : MonoBehaviour
{
    public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string loadingUrl);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

    public event LoadBeginDelegate OnLoadBegin;
    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event ReceivedKeyCodeDelegate OnReceivedKeyCode;

    public string url;
    public bool autoShowWhenLoadComplete;
    public bool toolBarShow;
    public bool backButtonEnable = true;

    private readonly List<string> _urlSchemes = new List<string> { "uniwebview" };
    private bool _visible;

    /// <summary>Loads the page: reports its start now and its end on the next frame; a local file that is missing fails.</summary>
    public void Load(string aUrl)
    {
        url = aUrl;
        if (OnLoadBegin != null) OnLoadBegin(this, aUrl);
        Run(LoadRoutine(aUrl));
    }

    private IEnumerator LoadRoutine(string aUrl)
    {
        yield return null;
        // Any URL but an empty one or a missing local file counts as loaded, with no request made;
        // UniWebView fetches the page and can fail.
        bool success = !string.IsNullOrEmpty(aUrl);
        if (success && aUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            string path = Uri.UnescapeDataString(aUrl.Substring("file://".Length));
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0) path = path.Substring(0, cut);
            success = File.Exists(path);
        }
        if (OnLoadComplete != null) OnLoadComplete(this, success, aUrl);
        if (success && autoShowWhenLoadComplete) Show(false, UniWebViewTransitionEdge.None, 0f, null);
    }

    /// <summary>
    /// Fade and direction are ignored and nothing is drawn; UniWebView animates the native view.
    /// </summary>
    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        _visible = true;
        Run(After(duration, finishAction));
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        _visible = false;
        Run(After(duration, finishAction));
    }

    private IEnumerator After(float seconds, Action action)
    {
        if (seconds > 0f) yield return new WaitForSeconds(seconds);
        if (action != null) action();
    }

    private void Run(IEnumerator routine)
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(routine);
            return;
        }
        while (routine.MoveNext()) { }
    }

    public void AddUrlScheme(string scheme)
    {
        if (!_urlSchemes.Contains(scheme)) _urlSchemes.Add(scheme);
    }

    /// <summary>No script engine here: the call is accepted and nothing runs.</summary>
    public void EvaluatingJavaScript(string javaScript) { }

    /// <summary>
    /// Does nothing here; UniWebView clears the web view's cache.
    /// </summary>
    public void CleanCache() { }

    /// <summary>
    /// No spinner exists in this stub; UniWebView shows one while loading.
    /// </summary>
    public void SetShowSpinnerWhenLoading(bool show) { }

    public void SetSpinnerLabelText(string text) { }

    public void ShowToolBar(bool animate) { toolBarShow = true; }
}

/// <summary>A message sent by the page through one of the web view's URL schemes: scheme://path?query</summary>
public partial struct UniWebViewMessage
{
    public string rawMessage { get; private set; }
    public string path { get; private set; }

    public UniWebViewMessage(string rawMessage) : this()
    {
        this.rawMessage = rawMessage;
        string rest = rawMessage ?? "";
        int sep = rest.IndexOf("://", StringComparison.Ordinal);
        if (sep >= 0) rest = rest.Substring(sep + 3);
        int q = rest.IndexOf('?');
        path = Uri.UnescapeDataString(q >= 0 ? rest.Substring(0, q) : rest);
    }
}
