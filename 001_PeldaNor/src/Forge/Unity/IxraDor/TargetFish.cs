using UnityEngine;

namespace Forge.Unity.IxraDor
{
	/// <summary>
	/// Empty component, used only as a marker.
	/// </summary>
	public class TargetFish : MonoBehaviour
	{
		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{

		}
	}
}
