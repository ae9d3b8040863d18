/*
 * Publishes Time.time as the global shader float "unityTime" each frame, after all Update calls
 * have run.
 */
using UnityEngine;

public class TCP2_ShaderUpdateUnityTime : MonoBehaviour {
	void LateUpdate() {
       Shader.SetGlobalFloat("unityTime", Time.time);
    }
}
