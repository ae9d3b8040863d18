// Stand-in for Vuforia (AR tracking SDK): the runtime records that it was initialised; no camera, no tracking.
namespace Vuforia
{
    public partial class VuforiaRuntime
    {
        static VuforiaRuntime s_Instance;

        public static VuforiaRuntime Instance { get { return s_Instance ?? (s_Instance = new VuforiaRuntime()); } }

        public bool HasInitialized { get; private set; }

        public void InitVuforia()
        {
            HasInitialized = true;
        }
    }
}
