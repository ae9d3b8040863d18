// Stand-in for Medvedya.SpriteDeformerTools (sprite mesh deformer): keeps the sprite/texture it shows and the dirty flags; no mesh is built.
using UnityEngine;

namespace Medvedya.SpriteDeformerTools
{
    public partial class SpriteDeformerWithMaterialPropertyBlock : MonoBehaviour
    {
        public Sprite sprite;
        public bool dirty_tris;
        public bool dirty_uv;
        public bool dirty_offset;
        public bool dirty_normals;

        public Texture Texture { get; private set; }

        public void SetTexture(Texture texture)
        {
            Texture = texture;
        }

        public void UpdateMeshImmediate()
        {
            dirty_tris = dirty_uv = dirty_offset = dirty_normals = false;
        }
    }
}
