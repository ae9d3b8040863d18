/*
 * Reports the scene as loaded only once the AR manager instance exists and reports itself ready.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_ARLoader : FSM_SceneLoader
    {
        #region FSM_SceneLoader

        protected override bool IsSceneLoaded()
        {
            return ARManager.Instance != null && ARManager.IsReady;
        }

        #endregion
    }
}
