/*
 * Describes the 3D model paired with a drawing: its name, animal type and AR marker. LoadPrefab
 * loads the model from the "creator_models" bundle once until UnloadPrefab clears it.
 */
using UnityEngine;
using System.Collections;
using System;

namespace PeldaNor.Creator {

	[Serializable]
	public class DrawingModel {

		public int StarsCost;

		public string ModelName;

		public AnimalType AnimalType;

		[NonSerialized]
		public GameObject PrefabModel;

		[NonSerialized][HideInInspector]
		public bool Loaded;

		public TextAsset MarkerPDF;

		public string Name { get { return ModelName; } }

		/// <summary>
		/// An empty or null ModelName means the drawing has no model, and the AR button stays
		/// hidden.
		/// </summary>
		public bool IsValid { get { return !string.IsNullOrEmpty (ModelName); } }

		public IEnumerator LoadPrefab() {
			if (Loaded) {
				yield break;
			}
			AssetBundles.AssetBundleLoadAssetOperation req = AssetBundles.AssetBundleManager.LoadAssetAsync ("creator_models", ModelName, typeof(GameObject));
			// Steps the load each frame until it finishes, then stores the asset and marks it
			// loaded.
			while (req.MoveNext()) {
				yield return null;
			}
			PrefabModel = req.GetAsset<GameObject> ();
			Loaded = true;
		}

		public void UnloadPrefab() {
			PrefabModel = null;
			AssetBundles.AssetBundleManager.UnloadAssetBundle (ModelName);
			Loaded = false;
		}
	}
}
