/*
 * Base sheet whose defaults specific sheets override. It tracks the game objects drawn on it,
 * shows or hides them together and destroys them on reset. The defaults enable the drawing
 * manager, hide the done button and helper image, report the sheet as already processed and ignore
 * draws and done presses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorraFen
{
    public class ADSheet : MonoBehaviour
    {
        public GameObject DrawObjectPrefab;
        public float LineWidth;
        public HelperPositions HelperPosition;
        public SheetDrawLocations SheetDrawLocation;

        /// <summary>
        /// Filled through AddGameObject, which ADSheetGameObject calls when an object registers
        /// with this sheet.
        /// </summary>
        protected List<GameObject> SheetGameObjects = new List<GameObject>();

        public virtual Sprite CurrentStepImg
        {
            get { return null; }
        }

        public virtual Sprite FinalSprite
        {
            get { return null; }
        }

        public virtual void Show(bool b)
        {
            foreach (GameObject sheetGameObject in SheetGameObjects)
            {
                sheetGameObject.SetActive(b);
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
            foreach (GameObject gameObject in SheetGameObjects)
            {
                Destroy(gameObject);
            }

            // A fresh list replaces the old one, so removals from objects whose destruction
            // completes later hit the new list and find nothing.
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

        public virtual bool HasBeenProcessed()
        {
            return true;
        }
    }
}
