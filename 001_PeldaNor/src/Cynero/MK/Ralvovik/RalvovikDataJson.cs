using System;
using System.Collections.Generic;

namespace Cynero.MK.Ralvovik
{
    /// <summary>
    /// The saved unlock list, written to the child's PersistentData file.
    /// </summary>
    [Serializable]
    public class RalvovikDataJson
    {
        public List<RalvovikProfession> UnlockedProfessionsList = new List<RalvovikProfession>();
    }
}
