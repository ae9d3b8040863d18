// Stand-in for UnityEngine.Gradient: a colour gradient the code creates and hands to a particle system (no keys are read).
namespace UnityEngine
{
    [System.Serializable]
    public partial class Gradient { }
}
