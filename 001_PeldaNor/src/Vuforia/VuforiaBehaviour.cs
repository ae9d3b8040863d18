using UnityEngine;


namespace Vuforia
{
    /// <summary>
    /// This singleton class manages the relationship between the Vuforia SDK and Unity:
    /// it manages the Unity native code to perform AR, and implements the communication
    /// between Unity data model and Vuforia engine.
    /// This is done by observing MonoBehaviour methods 
    /// </summary>
    public class VuforiaBehaviour : VuforiaAbstractBehaviour
    {
        #region Properties

        /// <summary>
        /// Singleton instance accessor.
        /// </summary>
        public static new VuforiaBehaviour Instance
        {
            get
            {
                // Cached on first access. Unity's overloaded == treats a destroyed object as null,
                // so the scene is searched again after destruction; the result is null when no
                // VuforiaBehaviour exists.
                if (mVuforiaBehaviour == null)
                    mVuforiaBehaviour = GameObject.FindObjectOfType<VuforiaBehaviour>();

                return mVuforiaBehaviour;
            }
        }

        #endregion // Properties

        #region Fields

        static VuforiaBehaviour mVuforiaBehaviour = null;

        #endregion // Fields

        #region Methods

        protected override void Awake()
        {
            // Stays a null player on any platform that is neither Android, iOS nor play mode.
            IUnityPlayer player = new NullUnityPlayer();
            if (Application.platform == RuntimePlatform.Android)
            {
                player = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                player = new IOSUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsPlayMode())
            {
                player = new PlayModeUnityPlayer();
            }

            // The player implementation is chosen and the factory starter component added before
            // base.Awake runs.
            SetUnityPlayerImplementation(player);
            gameObject.AddComponent<ComponentFactoryStarterBehaviour>();
            base.Awake();
        }

        #endregion // Methods
    }
}
