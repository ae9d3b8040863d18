// Stand-in for UnityEngine.Bounds (engine core), Creator part: the ray test the Creator's raycaster asks.
namespace UnityEngine
{
    public partial struct Bounds
    {
        public bool IntersectRay(Ray ray)
        {
            float enter;
            Vector3 normal;
            return Physics.IntersectRay(this, ray, out enter, out normal);
        }

        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 normal;
            return Physics.IntersectRay(this, ray, out distance, out normal);
        }
    }
}
