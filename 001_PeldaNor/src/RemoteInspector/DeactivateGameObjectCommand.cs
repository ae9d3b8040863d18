/*
 * Deactivates the GameObject found by its instance ID through SceneUtils.FindGameObject. Execute
 * returns the string "true" when the object is found and "false" when the lookup yields null.
 */
using System;
using UnityEngine;

namespace RemoteInspector
{
    [System.Serializable]
    public class DeactivateGameObjectCommand : IRemoteInspectorCommand
    {
        public int InstanceID;
        public DeactivateGameObjectCommand(int InstanceID)
        {
            this.InstanceID = InstanceID;
        }
        public string Execute()
        {
            var gameObject = SceneUtils.FindGameObject(InstanceID);
            if (gameObject != null)
            {
                gameObject.SetActive(false);
                return "true";
            }
            else
            {
                return "false";
            }
        }
    }
}
