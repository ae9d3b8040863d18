/*
 * Shows an image resource in the object's Image, tiled or simple. When the resource holds several
 * sprites, a coroutine cycles through them using the spritesheet's delay and loop setting.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
    public class StoryImageResourceRenderer : MonoBehaviour
    {
        StoryImageResource resource;
        StorySpritesheetAttributes spritesheetAttributes;
        private Image ImageRenderer;

        private void Awake()
        {
            ImageRenderer = gameObject.EnsureComponent<Image>();
        }

        public void RenderImage(StoryImageResource resource, bool tile = false)
        {
            ImageRenderer.type = tile ? Image.Type.Tiled : Image.Type.Simple;
            this.resource = resource;
            spritesheetAttributes = resource.SpritesheetAttributes;
            // Sprites must hold at least one entry; index 0 is shown at once, before any delay.
            ImageRenderer.sprite = resource.Sprites[0];
            if (resource.Sprites.Length > 1)
            {
                StartCoroutine(SpriteAnimationLoop());
            }
        }

        IEnumerator SpriteAnimationLoop()
        {
            int currentSpriteIndex = 1;
            WaitForSeconds animationDelay = new WaitForSeconds(spritesheetAttributes.DelayInSeconds);
            yield return animationDelay;
            // Without Loop, this ends once the index wraps to 0. With three sprites it shows 1 and
            // then 2, and stops on the last sprite.
            while (currentSpriteIndex > 0 || spritesheetAttributes.Loop)
            {
                ImageRenderer.sprite = resource.Sprites[currentSpriteIndex];
                currentSpriteIndex++;
                currentSpriteIndex %= resource.Sprites.Length;
                yield return animationDelay;
            }
        }
        
        public void Hide()
        {
        }
    }
}
