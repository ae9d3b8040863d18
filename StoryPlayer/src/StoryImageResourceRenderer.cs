/*
 * Shows a story image resource on the object's Image. When the resource has several sprites, a
 * coroutine cycles through them as a frame animation. Each frame waits the animation delay, and
 * the last frame also adds the loop-end wait. A non-looping resource stops on its last frame.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	public class StoryImageResourceRenderer : MonoBehaviour {
		private Image ImageRenderer;
		private StoryImageResource resource;
		private StorySpriteSheetAnimationAttributes spritesheetAnimation;

		private void Awake() {
			ImageRenderer = gameObject.EnsureComponent<Image>();
		}

		public void RenderImage(StoryImageResource resource, bool tile = false) {
			ImageRenderer.type = tile ? Image.Type.Tiled : Image.Type.Simple;

			this.resource = resource;
			spritesheetAnimation = resource.Animation;

			// Sprites must hold at least one entry, since index 0 is read unconditionally.
			ImageRenderer.sprite = resource.Sprites[0];
			ImageRenderer.color = (Color)resource.Tint;

			if (resource.Sprites.Length > 1) StartCoroutine(_animationRoutine = SpriteAnimationLoop());
			ImageRenderer.raycastTarget = false;
		}

		private void OnDisable() {
			if (_animationRoutine != null) {
				StopCoroutine(_animationRoutine);
			}
		}

		private IEnumerator _animationRoutine;
		private IEnumerator SpriteAnimationLoop() {
			// Starts at 1 because RenderImage already showed sprite 0. With 3 sprites it shows 1,
			// then 2, and the index wraps to 0, which ends the loop unless the animation repeats.
			int currentSpriteIndex = 1;

			var animationDelay = new WaitForSeconds(spritesheetAnimation.DelayInSeconds);
			var loopEndedDelay = new WaitForSeconds(spritesheetAnimation.DelayInSeconds + spritesheetAnimation.LoopEndWaitTimeInSeconds);

			yield return animationDelay; // Delay before initial sprite

			while (currentSpriteIndex > 0 || spritesheetAnimation.Loop) {
				ImageRenderer.sprite = resource.Sprites[currentSpriteIndex];
				currentSpriteIndex++;
				currentSpriteIndex %= resource.Sprites.Length;

				bool finishedLoop = currentSpriteIndex == 0;
				if (finishedLoop) {
					yield return loopEndedDelay; // Frame animation wait
				} else {
					yield return animationDelay; // Animation delay
				}
			}
		}

		public void Hide() { }
	}
}
