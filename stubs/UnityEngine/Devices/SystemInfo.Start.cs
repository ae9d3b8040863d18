// Stand-in for UnityEngine.SystemInfo (device): the device id that DeviceUtils.GetUDID reads for the app's context; fixed unless the host sets one.
using System;

namespace UnityEngine
{
    public partial class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Guid.Empty.ToString("N");
    }
}
