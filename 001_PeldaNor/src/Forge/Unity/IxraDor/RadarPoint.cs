/*
 * Radar marker whose GameObject is switched off in Awake; its runtime state fields are not
 * serialized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
	public class RadarPoint : MonoBehaviour
	{

		public Image pointImage;

		[System.NonSerialized] public bool isActive;
		[System.NonSerialized] public Vector3 currentPosition;
		[System.NonSerialized] public Coroutine visiblityCoroutine;

        private void Awake()
        {
			gameObject.SetActive(false);
        }

    }

}
