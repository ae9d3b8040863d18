/*
 * Execute returns the hierarchy from SceneUtils.GetSceneHierarchy, serialized to a JSON string
 * with JsonUtility.
 */
using UnityEngine;

namespace RemoteInspector
{
    public class GetSceneHierarchyCommand : IRemoteInspectorCommand
    {
        public GetSceneHierarchyCommand()
        {
        }
        public string Execute()
        {
            return JsonUtility.ToJson(
                SceneUtils.GetSceneHierarchy()
            );
        }
    }
}
