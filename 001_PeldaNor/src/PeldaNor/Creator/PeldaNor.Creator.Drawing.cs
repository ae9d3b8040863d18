/*
 * Describes one gallery drawing and loads its assets on demand. The drawing's settings are
 * serialized, while the prefab, parts, thumbnail and load flags exist only at runtime. LoadPrefab
 * fetches the prefab from the "creator_drawings" bundle and builds the colour parts once.
 * LoadThumbnail fetches a "thumbnail" sprite from the bundle named after the prefab. IsLocked
 * decides whether a child may open the drawing.
 */
using UnityEngine;
using System.Collections;
using System;
using Flux;
using AssetBundles;
using System.Collections.Generic;

namespace PeldaNor.Creator {

	[Serializable]
	public class Drawing {

		public int Index;

        public bool IsUserFreeDrawing;

		public int StarsCost;

		public string PrefabName;

		public DrawingModel Model;

        [NonSerialized]
		public GameObject Prefab;

		[NonSerialized][HideInInspector]
		public bool Loaded;

		[NonSerialized]
		public List<DrawingPart> Parts = new List<DrawingPart> ();

		[NonSerialized][HideInInspector]
		public Sprite Thumbnail;

		[NonSerialized][HideInInspector]
		public bool LoadingThumbnail;

		public RenderTexture CachedRenderTexture;

		public string Name { get { return PrefabName; } }

		public IEnumerator LoadPrefab() {
			// Returns at once when already loaded; UnloadPrefab clears the flag so the prefab can
			// be loaded again.
			if (Loaded) {
				yield break;
			}
			AssetBundleLoadAssetOperation req = AssetBundleManager.LoadAssetAsync ("creator_drawings", PrefabName, typeof(GameObject));
			// The operation is stepped by hand once per frame until it reports that it is
			// finished.
			while (req.MoveNext()) {
				yield return null;
			}
			Prefab = req.GetAsset<GameObject> ();
			// One part per numbered DrawingPartRenderer of the prefab, made once, so the colours
			// stay with the drawing when it is loaded again.
			if (Parts.Count == 0 && Prefab != null) {
				foreach (var partRenderer in Prefab.GetComponentsInChildren<DrawingPartRenderer> (true)) {
					// For example, with no parts yet, a renderer with index 3 adds parts 0, 1, 2
					// and 3. A later renderer with index 1 adds nothing.
					while (Parts.Count <= partRenderer.DrawingPartIndex) {
						Parts.Add (new DrawingPart { Index = Parts.Count });
					}
				}
			}
			Loaded = true;
		}

		public void UnloadPrefab() {
			Prefab = null;
			AssetBundleManager.UnloadAssetBundle (PrefabName);
			Loaded = false;
		}

		public void UnloadThumbnail() {
			// A thumbnail that is still loading is left alone, and the load flag keeps a second
			// load from starting.
			if (Thumbnail != null && !LoadingThumbnail) {
				AssetBundleManager.UnloadAssetBundle (PrefabName);
				Thumbnail = null;
			}
		}

		public IEnumerator LoadThumbnail() {
			if (Thumbnail == null && !LoadingThumbnail) {
				LoadingThumbnail = true;
				AssetBundleLoadAssetOperation req = AssetBundleManager.LoadAssetAsync (PrefabName, "thumbnail", typeof(Sprite));
				while (req.MoveNext()) {
					yield return null;
				}
				Thumbnail = req.GetAsset<Sprite> ();
				LoadingThumbnail = false;
			}
		}

        /// <summary>
        /// A drawing with index 9999, no model and a stars cost of 0, so IsLocked is always false
        /// for it.
        /// </summary>
        public static Drawing FreeDrawing() {
            return new Drawing {
                Index = 9999,
                IsUserFreeDrawing = true,
				PrefabName = "creator_free_hand_drawing"
            };
        }

        public bool IsLocked(Child child) {
            // A free drawing never reads child, because the cost check fails first; a paid drawing
            // needs a non-null child.
            if (StarsCost > 0 && !child.AProgress.IsDrawingUnlocked(Name)) {
                return true;
            }
            return false;
        }
	}
}
