using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A frame telling a guest why registering helps; Show keeps it up for the given seconds.
    /// </summary>
    [PrefabSettings("reasonregisterframe", false)]
    public class ReasonRegisterFrame : AssetSingleton<ReasonRegisterFrame>
    {
        public GameObject Root;

        public bool Active { get; private set; }

        private Coroutine _Hide;

        public void Show(float seconds = 5f)
        {
            Active = true;
            if (Root != null)
                Root.SetActive(true);
            if (_Hide != null)
                StopCoroutine(_Hide);
            _Hide = StartCoroutine(HideAfter(seconds));
        }

        private IEnumerator HideAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Active = false;
            if (Root != null)
                Root.SetActive(false);
            _Hide = null;
        }
    }
}
