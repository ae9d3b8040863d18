using System;
using UnityEngine;

namespace Cynero.MK.Ralvovik
{
    [CreateAssetMenu(fileName = "New DataBase", menuName = "Ralvovik/New Database", order = 2)]
    public class RalvovikDatabase : ScriptableObject
    {
        public RalvovikDictionary Database = new RalvovikDictionary();

        /// <summary>
        /// The first mask whose code list holds this exact code, or null when none does.
        /// </summary>
        public RalvovikScriptable GetRalvovikMask(string qrCode)
        {
            foreach (var ralvovik in Database)
            {
                if (ralvovik.Value.QrCode.Contains(qrCode))
                {
                    return ralvovik.Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Non-generic subclass so Unity can serialize the generic dictionary as a field.
    /// </summary>
    [Serializable]
    public class RalvovikDictionary : SDictionary<RalvovikProfession, RalvovikScriptable> { }
}
