/*
 * Cycles a UI Text through one, two and three dots every quarter second, restarting from one dot
 * each time the object is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingDots : MonoBehaviour {
    private Text _DotsTx;

    private void OnEnable()
    {
        if (_DotsTx == null) {
            _DotsTx = GetComponent<Text>();
        }

        _DotsTx.text = ".";

        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        while (true) {
            // Wraps only at exactly three characters.
            if(_DotsTx.text.Length == 3) {
                _DotsTx.text = ".";
            } else {
                _DotsTx.text += ".";
            }
            yield return new WaitForSeconds(0.25f);
        }
    }
}
