/*
 * Waits for the WakaLoader asset singleton, then shows it. The loader receives Close as its done
 * callback, and Close runs the whole wait-and-show sequence again.
 */
using UnityEngine;

namespace PeldaNor
{
    public class WakaTester : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(StartGame());
        }

        private System.Collections.IEnumerator StartGame()
            {
                var routine = this.StartCoroutine<WakaLoader>(AssetSingleton<WakaLoader>.WaitForInstance());
                yield return routine.coroutine;
                AssetSingleton<WakaLoader>.Instance.Show(Close);
            }
            
            private void Close()
            {
                StartCoroutine(StartGame());
            }

        private void Update()
        {
        }
    }
}
