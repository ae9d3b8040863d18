// Stand-in for UnityEngine (graphics): QualitySettings values kept as set (nothing is rendered).
namespace UnityEngine
{
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

    public sealed partial class QualitySettings : Object
    {
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static int antiAliasing { get; set; }
    }
}
