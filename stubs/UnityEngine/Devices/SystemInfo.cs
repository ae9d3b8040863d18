// Stand-in for UnityEngine.SystemInfo: fixed facts about this machine (a device stand-in).
using System;

namespace UnityEngine
{
    public partial class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = UnityEngine.Rendering.GraphicsDeviceType.Null;
        public static bool supportsGyroscope { get; set; }

        /// <summary>
        /// Every format reports as supported here, whereas Unity answers by what the graphics
        /// device supports.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) { return true; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21
    }
}
