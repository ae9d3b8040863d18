using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Asks a grown-up to prove they are one before a parents-only screen opens. ShowGate shows
    /// the gate and yields true once the parent passes it, false when it is closed.
    /// </summary>
    [PrefabSettings("parentgate", false)]
    public class ParentGate : AssetSingleton<ParentGate>
    {
        public GameObject Root;

        private bool? _Result;

        public IEnumerator ShowGate()
        {
            _Result = null;
            if (Root != null)
                Root.SetActive(true);

            while (_Result == null)
                yield return null;

            if (Root != null)
                Root.SetActive(false);
            // Answered, the gate goes, so that the next ShowParentalGate finds none and shows a new one.
            Destroy(gameObject);
            yield return _Result.Value;
        }

        /// <summary>
        /// The gate's answer button: the parent passed the gate.
        /// </summary>
        public void Verify()
        {
            _Result = true;
            FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKParentGateVerified());
        }

        /// <summary>
        /// The gate's close button.
        /// </summary>
        public void Cancel()
        {
            _Result = false;
            FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKParentGateCancel());
        }
    }
}
