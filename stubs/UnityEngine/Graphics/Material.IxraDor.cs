// Stand-in for UnityEngine.Material, IxraDor's part: the constructor Object.Instantiate uses to clone a material asset.
namespace UnityEngine
{
    public partial class Material
    {
        Material() : this((Shader)null) { }
    }
}
