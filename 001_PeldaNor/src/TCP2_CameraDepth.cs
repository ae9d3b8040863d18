using UnityEngine;

#if UNITY_EDITOR
	using UnityEditor;
#endif

[ExecuteInEditMode]
[RequireComponent(typeof (Camera))]
public class TCP2_CameraDepth : MonoBehaviour 
{
	public bool RenderDepth = true;

	void OnEnable ()
	{
		SetCameraDepth();
	}

	void OnValidate ()
	{
		SetCameraDepth();
	}
	
	void SetCameraDepth ()
	{
		Camera m_camera = GetComponent<Camera>();

		if(RenderDepth)
			m_camera.depthTextureMode |= DepthTextureMode.Depth;
		else
			m_camera.depthTextureMode &= ~DepthTextureMode.Depth;
	}
}
