using System;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Scanner used in the editor, where there is no camera: the code typed into Code is reported
    /// as scanned when Scan is called, unless the scanner is paused.
    /// </summary>
    public class EditorQRScanner : MonoBehaviour, IQRScanner
    {
        public string Code;

        private bool _Paused;

        public Action<string> OnCodeScanned { get; set; }
        public DateTime LastCheck { get; set; }

        public void SetPause(bool paused)
        {
            _Paused = paused;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        [Sirenix.OdinInspector.ShowInInspector]
        public void Scan()
        {
            if (_Paused || string.IsNullOrEmpty(Code) || OnCodeScanned == null)
            {
                return;
            }
            LastCheck = DateTime.Now;
            OnCodeScanned(Code);
        }
    }
}
