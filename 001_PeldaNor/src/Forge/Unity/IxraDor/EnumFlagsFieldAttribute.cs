using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Marks a [Flags] enum field so the inspector draws it as a multi-choice mask.
    /// </summary>
    public class EnumFlagsFieldAttribute : PropertyAttribute
    {
    }
}
