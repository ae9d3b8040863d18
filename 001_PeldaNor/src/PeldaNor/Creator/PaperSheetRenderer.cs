/*
 * Controls a paper sheet object: whether its mesh renderer is visible, which texture its sprite
 * deformer shows, and its position through Animator triggers and a bool. Textures come either from
 * a 1920x1080 camera screenshot or from a texture passed in, and the deformer's sprite is cleared
 * first in both cases. The coroutine movers set one trigger and yield a single frame. The Move
 * methods reset both move triggers before acting.
 */
using UnityEngine;
using System.Collections;

using Medvedya.SpriteDeformerTools;
using AdvancedInspector;

namespace PeldaNor.Creator
{
    public class PaperSheetRenderer : MonoBehaviour
    {
        public CameraShot CameraShot;
        public SpriteDeformerWithMaterialPropertyBlock SpriteDeformer;

        public Animator Animator;

        public MeshRenderer MeshRenderer;

        public float PixelsPerUnit = 160;


        public void ShowMeshRenderer()
        {
            MeshRenderer.enabled = true;
        }



        public void HideMeshRenderer()
        {
            MeshRenderer.enabled = false;
        }



        /// <summary>
        /// Flags triangles, UVs, offsets and normals as dirty before UpdateMeshImmediate, so the
        /// whole mesh is rebuilt at once.
        /// </summary>
        public void UpdateMeshImmediate()
        {
            SpriteDeformer.dirty_tris = true;
            SpriteDeformer.dirty_uv = true;
            SpriteDeformer.dirty_offset = true;
            SpriteDeformer.dirty_normals = true;
            SpriteDeformer.UpdateMeshImmediate();
        }

        [Inspect] //This is to take screenshot from a model that has Vuforia cloud recognition, where we can't expect the user to upload the photo anyway..
        public void CaptureCurrentDrawing()
        {
            Texture captureTexture = CameraShot.TakeScreenshot(1920, 1080);

            SpriteDeformer.sprite = null;
            SpriteDeformer.SetTexture(captureTexture);
        }

        public void CaptureDrawingTexture(Texture drawingTexture)
        {
            SpriteDeformer.sprite = null;
            // A null or destroyed texture leaves the sprite cleared and the deformer's texture
            // unchanged.
            if (drawingTexture)
            {
                SpriteDeformer.SetTexture(drawingTexture);
            }
        }

        public System.Collections.IEnumerator Center()
        {

            Animator.SetTrigger("Center_position");
            yield return null;
        }


        public System.Collections.IEnumerator GoToRight()
        {

            Animator.SetTrigger("Right_position");
            yield return null;
        }

        public System.Collections.IEnumerator GoToLeft()
        {

            Animator.SetTrigger("Left_position");
            yield return null;
        }

        public void MoveLeft()
        {
            // Resetting both triggers first drops any move still pending, so only the latest
            // direction fires.
            Animator.ResetTrigger("move_left");
            Animator.ResetTrigger("move_right");
            Animator.SetTrigger("move_left");
        }

        public void MoveRight()
        {
            Animator.ResetTrigger("move_left");
            Animator.ResetTrigger("move_right");
            Animator.SetTrigger("move_right");
        }

        public void MoveVertical(bool value)
        {
            // Clears pending left or right moves so they cannot fire after the 3DView bool
            // changes.
            Animator.ResetTrigger("move_left");
            Animator.ResetTrigger("move_right");
            Animator.SetBool("3DView", value);
        }
    }
}
