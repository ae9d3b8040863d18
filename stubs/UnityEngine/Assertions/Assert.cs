// Stand-in for UnityEngine.Assertions: the raiseExceptions switch, kept as set.
namespace UnityEngine.Assertions
{
    public static partial class Assert
    {
        public static bool raiseExceptions = true;
    }
}
