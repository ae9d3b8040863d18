/*
 * Controls the paper sheet that shows a drawing. An Animator moves the sheet, a sprite deformer
 * displays a texture on its mesh, and the mesh renderer can be shown or hidden. Center, GoToRight
 * and GoToLeft are coroutines that set their trigger and wait one frame. MoveLeft, MoveRight and
 * MoveVertical clear both pending move triggers before setting their own parameter.
 */
using System.Collections;
using Medvedya.SpriteDeformerTools;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PriteVik
{
    public class MPPaperSheetRenderer : MonoBehaviour
    {
        /// <summary>
        /// Hashed Animator parameter names; they have to match the parameters in the sheet's
        /// Animator controller.
        /// </summary>
        private static readonly int s_CenterPosition = Animator.StringToHash("Center_position");
        private static readonly int s_RightPosition = Animator.StringToHash("Right_position");
        private static readonly int s_LeftPosition = Animator.StringToHash("Left_position");
        private static readonly int s_MoveLeft = Animator.StringToHash("move_left");
        private static readonly int s_MoveRight = Animator.StringToHash("move_right");
        private static readonly int s_Property = Animator.StringToHash("3DView");

        [SerializeField] private MPUnityCameraShot _UnityCameraShot;
        
        [SerializeField] private SpriteDeformerWithMaterialPropertyBlock _SpriteDeformer;

        [SerializeField] private Animator _Animator;
        
        [SerializeField] private MeshRenderer _MeshRenderer;

        public void ShowMeshRenderer()
        {
            _MeshRenderer.enabled = true;
        }
        
        public void HideMeshRenderer()
        {
            _MeshRenderer.enabled = false;
        }

        /// <summary>
        /// Marks triangles, UVs, offsets and normals as dirty so the immediate update rebuilds all
        /// of them.
        /// </summary>
        public void UpdateMeshImmediate()
        {
            _SpriteDeformer.dirty_tris = true;
            _SpriteDeformer.dirty_uv = true;
            _SpriteDeformer.dirty_offset = true;
            _SpriteDeformer.dirty_normals = true;
        
            _SpriteDeformer.UpdateMeshImmediate();
        }

        [ShowInInspector]
        public void CaptureCurrentDrawing()
        {
            // A 1920x1080 shot from the camera helper becomes the sheet's texture; the sprite is
            // cleared so the deformer uses the texture instead.
            var tex = _UnityCameraShot.TakeScreenshot(1920, 1080);
            _SpriteDeformer.sprite = null;
            _SpriteDeformer.SetTexture(tex);
        }

        public void CaptureDrawingTexture(Texture drawingTexture)
        {
            // The sprite is cleared even for a null texture, in which case the previous texture
            // stays.
            _SpriteDeformer.sprite = null;

            if (drawingTexture != null)
            {
                _SpriteDeformer.SetTexture(drawingTexture);
            }
        }

        public IEnumerator Center()
        {
            _Animator.SetTrigger(s_CenterPosition);
            yield return null;
        }
        
        public IEnumerator GoToRight()
        {
            _Animator.SetTrigger(s_RightPosition);
            yield return null;
        }

        public IEnumerator GoToLeft()
        {
            _Animator.SetTrigger(s_LeftPosition);
            yield return null;
        }

        public void MoveLeft()
        {
            // Both move triggers are reset so a trigger still pending from an earlier call cannot
            // fire after this one.
            _Animator.ResetTrigger(s_MoveLeft);
            _Animator.ResetTrigger(s_MoveRight);
            _Animator.SetTrigger(s_MoveLeft);
        }

        public void MoveRight()
        {        
            _Animator.ResetTrigger(s_MoveLeft);
            _Animator.ResetTrigger(s_MoveRight);
            _Animator.SetTrigger(s_MoveRight);
        }
        
        public void MoveVertical(bool value)
        {        
            _Animator.ResetTrigger(s_MoveLeft);
            _Animator.ResetTrigger(s_MoveRight);
            _Animator.SetBool(s_Property, value);
        }
    }
}
