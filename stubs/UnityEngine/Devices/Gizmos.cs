// Stand-in for UnityEngine.Gizmos: editor drawing, nothing is drawn.
namespace UnityEngine
{
    public partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
