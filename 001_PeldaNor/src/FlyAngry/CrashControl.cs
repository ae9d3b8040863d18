/*
 * Obstacle that, on its first Initialize, instantiates one randomly picked prefab under SpawnRoot
 * and keeps it for later pool reuse. Each spawn gives that prefab a fresh random rotation, and a
 * bird touching the trigger blurs the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using FluxUnity;

namespace FlyAngry
{
	public class CrashControl : Spawnable
	{
		public List<GameObject> CrashPrefabList;
		public Transform SpawnRoot;

		private GameObject _SpawnedObject;

		public override void Initialize(ISpawnPointParameters sParameters)
		{
			base.Initialize(sParameters);

			// The child instance survives pooling, so only the first Initialize creates it.
			if (_SpawnedObject == null)
			{
				_SpawnedObject = Instantiate(CrashPrefabList[Random.Range(0, CrashPrefabList.Count)], SpawnRoot);
			}
			

			_SpawnedObject.transform.rotation = Random.rotation;
		}

		public void TriggerCallback(Collider other)
		{
			BaseFlier bird = other.gameObject.GetComponent<BaseFlier>();

			if (bird != null)
			{
				FlyAngryStore.Instance.CamHandler.ActivateBlur();
			}
		}
	}
}
