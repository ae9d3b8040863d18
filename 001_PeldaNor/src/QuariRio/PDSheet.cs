/*
 * A base sheet whose virtual defaults PDSheetHolder queries to configure its UI. It tracks the
 * game objects registered on it, toggles them with Show and destroys them in ResetSheet. By
 * default it enables drawing, hides the done button and helper images, provides no sprites and
 * reports itself as already processed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuariRio
{
    public class PDSheet : MonoBehaviour
    {
        public GameObject DrawObjectPrefab;
        public float LineWidth;
        public HelperPositions HelperPosition;
        public SheetDrawLocations SheetDrawLocation;

        /// <summary>
        /// This list is filled through AddGameObject and RemoveGameObject. ResetSheet replaces it
        /// with an empty list after destroying every entry.
        /// </summary>
        protected List<GameObject> SheetGameObjects = new List<GameObject>();

        public virtual Sprite CurrentStep => null;
        public virtual Sprite FinalSprite => null;


        public virtual void Show(bool b)
        {
            foreach (var go in SheetGameObjects)
            {
                go.SetActive(b);
            }
        }

        public virtual bool ShowDoneButton()
        {
            return false;
        }

        public virtual IEnumerator PreProcessSheet()
        {
            yield break;
        }

        public virtual void ProcessDraw(ref LineRenderer lineRenderer)
        {
        }

        public virtual bool EnableDrawingManager()
        {
            return true;
        }

        public virtual void ResetSheet()
        {
            foreach (var go in SheetGameObjects)
            {
                // Each tracked object is destroyed, but the list itself is swapped for a new one
                // afterwards rather than being cleared while it is being iterated.
                Destroy(go);
            }

            SheetGameObjects = new List<GameObject>();
        }

        public virtual void ProcessDoneButton()
        {
        }

        public virtual void AddGameObject(GameObject go)
        {
            SheetGameObjects.Add(go);
        }

        public virtual void RemoveGameObject(GameObject go)
        {
            SheetGameObjects.Remove(go);
        }

        public virtual bool ShowHelperImage()
        {
            return false;
        }

        /// <summary>
        /// Returning true keeps PDSheetHolder.LoadSheet from starting PreProcessSheet. An override
        /// that returns false makes LoadSheet run PreProcessSheet as a coroutine on the holder.
        /// </summary>
        public virtual bool HasBeenProcessed()
        {
            return true;
        }
    }
}
