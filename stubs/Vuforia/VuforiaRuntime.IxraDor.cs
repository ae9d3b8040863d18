// Stand-in for Vuforia (AR tracking SDK), IxraDor's part: the initialisation state as set by InitVuforia/Deinit.
namespace Vuforia
{
    public partial class VuforiaRuntime
    {
        public enum InitState { NOT_INITIALIZED, INITIALIZING, INITIALIZED }

        public InitState InitializationState { get { return HasInitialized ? InitState.INITIALIZED : InitState.NOT_INITIALIZED; } }

        public void Deinit()
        {
            HasInitialized = false;
        }
    }
}
