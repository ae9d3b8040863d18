/*
 * Activates the GameObject found by its instance ID through SceneUtils.FindGameObject. Execute
 * returns the string "true" when the object is found and "false" when the lookup yields null.
 */
using System;
using UnityEngine;

namespace RemoteInspector
{
    [System.Serializable]
    public class ActivateGameObjectCommand : IRemoteInspectorCommand
    {
        public int InstanceID;
        public ActivateGameObjectCommand(int InstanceID)
        {
            this.InstanceID = InstanceID;
        }
        public string Execute()
        {
            var gameObject = SceneUtils.FindGameObject(InstanceID);
            if (gameObject != null)
            {
                gameObject.SetActive(true);
                return "true";
            }
            else
            {
                return "false";
            }
        }
    }
}
