// Stand-in for UnityEngine.AudioLowPassFilter: the filter's settings kept as state (no audio processing).
namespace UnityEngine
{
    public partial class AudioLowPassFilter : Behaviour
    {
        [field: SerializeField] public float cutoffFrequency { get; set; } = 5000f;
    }
}
