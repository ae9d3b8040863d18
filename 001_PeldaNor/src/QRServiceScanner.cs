/*
 * MonoBehaviour whose Start and Update are empty, so attaching it has no effect.
 */
using UnityEngine;
using Vuforia;
using ZXing;

public class QRServiceScanner : MonoBehaviour
{
    void Start() {
    }

    void Update() {
    }
    
}
