/*
 * Builds a flat, JsonUtility-serializable snapshot of a GameObject tree. Each SceneGameObject
 * records an instance ID, a name, its own active flag and its parent's ID, with -1 for roots. The
 * tree can be rebuilt from these parent links with GetGameObjectChildren.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RemoteInspector
{

    [System.Serializable]
    public class SceneGameObject
    {
        [SerializeField]
        int instanceID;
        [SerializeField]
        string name;
        [SerializeField]
        int parentInstanceID;
        [SerializeField]
        bool active;

        public int InstanceID { get { return instanceID; } }
        public string Name { get { return name; } }
        public int ParentInstanceID { get { return parentInstanceID; } }

        /// <summary>
        /// -1 is the parent ID that GetSubTreeFromGameObject writes for objects passed in without a
        /// parent.
        /// </summary>
        public bool IsRoot { get { return parentInstanceID == -1; } }
        public bool IsActive { get { return active; } }
		
		/// <summary>
		/// Changes only this snapshot's flag, not the live GameObject.
		/// </summary>
		public void SetActive(bool active)
        {
            this.active = active;
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order, so each parent appears in the list before its
        /// descendants. For example, root A with child B, whose child is C, yields [A(-1), B(A's
        /// ID), C(B's ID)].
        /// </summary>
        public static void GetSubTreeFromGameObject(GameObject go, SceneGameObject parentGameObject, ref List<SceneGameObject> gameObjectList)
        {
            var sceneGameObject = new SceneGameObject();
            sceneGameObject.instanceID = go.GetInstanceID();
            sceneGameObject.name = go.name;
            // activeSelf is the object's own flag, not whether it is active in the hierarchy.
            sceneGameObject.active = go.activeSelf;
            if (parentGameObject == null)
            {
                sceneGameObject.parentInstanceID = -1;
            }
            else
            {
                sceneGameObject.parentInstanceID = parentGameObject.InstanceID;
            }
            gameObjectList.Add(sceneGameObject);

            foreach (Transform childTransform in go.transform)
            {
                GetSubTreeFromGameObject(childTransform.gameObject, sceneGameObject, ref gameObjectList);
            }
        }
    }
	
	public class SceneGameObjectComponent
    {
	}

    [System.Serializable]
    public class SceneHierarchy
    {
        [SerializeField]
        List<SceneGameObject> sceneGameObjects = new List<SceneGameObject>();

        public List<SceneGameObject> SceneGameObjects { get { return sceneGameObjects; } }

        public static SceneHierarchy Create(List<SceneGameObject> SceneGameObjects)
        {
            // Keeps the given list itself rather than a copy.
            return new SceneHierarchy() { sceneGameObjects = SceneGameObjects };
        }

        /// <summary>
        /// Scans the whole list each call and returns the entries whose parent ID equals this
        /// object's ID. An empty list means a leaf.
        /// </summary>
        public List<SceneGameObject> GetGameObjectChildren(SceneGameObject parent)
        {
            List<SceneGameObject> children = new List<SceneGameObject>();
            foreach(var go in sceneGameObjects)
            {
                if(go.ParentInstanceID == parent.InstanceID)
                {
                    children.Add(go);
                }
            }
            return children;
        }
    }
}
