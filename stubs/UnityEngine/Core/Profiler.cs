// Stand-in for UnityEngine (engine core): the profiler's memory probe, counting a texture's pixels at four bytes each.
namespace UnityEngine
{
    public static class Profiler
    {
        public static long GetRuntimeMemorySize(Object o)
        {
            var texture = o as Texture;
            return texture != null ? (long)texture.width * texture.height * 4 : 0;
        }
    }
}
