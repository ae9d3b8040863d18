using System.Collections.Generic;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// Chooses which UV channel of the model's meshes the drawing texture is mapped with, through
    /// the materials' "_UVChannel" property.
    /// </summary>
    public class MPMeshUVSwitcher : MonoBehaviour
    {
        private static readonly int s_UVChannel = Shader.PropertyToID("_UVChannel");

        [SerializeField] private List<Renderer> _Renderers = new List<Renderer>();

        public int CurrentUVChannel { get; private set; }

        public void SetUVChannelAsMain(int channel)
        {
            CurrentUVChannel = channel;
            foreach (Renderer r in _Renderers)
            {
                if (r != null)
                    SetMaterialUVChannel(new List<Material>(r.sharedMaterials), channel);
            }
        }

        public static void SetMaterialUVChannel(List<Material> materials, int channel)
        {
            foreach (Material m in materials)
            {
                if (m != null)
                    m.SetFloat(s_UVChannel, channel);
            }
        }
    }
}
