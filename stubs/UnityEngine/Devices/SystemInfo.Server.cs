// Stand-in for UnityEngine.SystemInfo (web API part): the device id the app registers with its server, one fixed id (a device stand-in).
using System;

namespace UnityEngine
{
    public partial class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Guid.Empty.ToString("N");
    }
}
