/*
 * Reads the active scene's GameObject tree, either as a serializable SceneHierarchy snapshot or as
 * a search for one live GameObject by instance ID. Both work by walking the scene's root objects
 * recursively.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RemoteInspector
{
    public class SceneUtils
    {
        /// <summary>
        /// Only the roots of the active scene and their descendants are included; each root subtree
        /// is flattened in turn into one list.
        /// </summary>
        public static SceneHierarchy GetSceneHierarchy()
        {
            Scene scene = SceneManager.GetActiveScene();

            GameObject[] rootGameObjects = scene.GetRootGameObjects();

            var gameObjectList = new System.Collections.Generic.List<SceneGameObject>();

            foreach (GameObject go in rootGameObjects)
            {
                SceneGameObject.GetSubTreeFromGameObject(go, null, ref gameObjectList);
            }

            return SceneHierarchy.Create(gameObjectList);
        }

        /// <summary>
        /// Depth-first search that checks this object first, then each child subtree in order. It
        /// returns the first match, or null if there is none.
        /// </summary>
        public static GameObject FindGameObject(GameObject gameObject, int instanceID)
        {
            if (gameObject.GetInstanceID() == instanceID)
            {
                return gameObject;
            }

            int count = gameObject.transform.childCount;

            for (int i = 0; i < count; ++i)
            {
                GameObject child = gameObject.transform.GetChild(i).gameObject;

                GameObject foundGO = FindGameObject(child, instanceID);

                if (foundGO != null)
                {
                    return foundGO;
                }
            }


            return null;
        }

        /// <summary>
        /// Searches each root of the active scene in order and returns null when no object has this
        /// ID.
        /// </summary>
        public static GameObject FindGameObject(int instanceID)
        {
            Scene scene = SceneManager.GetActiveScene();
            GameObject[] rootGameObjects = scene.GetRootGameObjects();

            foreach (GameObject go in rootGameObjects)
            {
                GameObject foundGO;
                foundGO = FindGameObject(go, instanceID);
                if (foundGO != null)
                {
                    return foundGO;
                }
            }

            return null;
        }
    }
}
