/*
 * Keeps a UI Text showing Prefix, then the localized value for localizedKey, then Sufix. It
 * subscribes to the language manager on Start and rebuilds the text on every language change.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;
using ArabicSupport;

[RequireComponent(typeof(Text))]
public class LocalizedTextSufixPrefix : MonoBehaviour
{
    [TextArea(5,20)]
    public string Prefix = "";
    [TextArea(5,20)]
    public string Sufix = "";

    void Start()
    {
        _TextObject = GetComponent<Text>();

        var mgr = MKLanguageManager.Instance;
        mgr.OnChangeLanguage += OnChangeLanguage;
        // Called directly once so the text is filled before any change event fires.
        OnChangeLanguage(mgr);
    }

    void OnDestroy()
    {
        if (MKLanguageManager.HasInstance)
        {
            MKLanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
    }

    void OnChangeLanguage(MKLanguageManager mgr)
    {
        // A missing key yields an empty string, leaving only Prefix followed by Sufix.
        TextHelper.SetText(_TextObject, Prefix + mgr.GetTextValue(localizedKey) + Sufix);
    }

    Text _TextObject;
    public string localizedKey = "INSERT_KEY_HERE";
}
