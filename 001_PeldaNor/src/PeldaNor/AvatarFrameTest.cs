/*
 * Test harness whose public methods, called from UI, wait for the AvatarFrameRenderer instance and
 * then show, hide or unload the frame, or animate stars to or from Source. Star amounts are read
 * from StarsField. Adding or removing first shows the frame in the upper left corner, and the star
 * flight starts only from Show's callback, so it does not begin before the frame has slid in.
 */
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class AvatarFrameTest : MonoBehaviour
	{
		public InputField StarsField;
		public Vector2 padding = new Vector2(100, 0);

		public Transform Source;

		bool coiso;

		public void Add()
		{
			// int.Parse throws when the field does not hold a whole number.
			StartCoroutine(AddStars(int.Parse(StarsField.text)));
		}

		public void Show(int iType)
		{
			// The int is cast directly, so it must match a CornerSlideType value.
			CornerSlideType type = (CornerSlideType)iType;
			StartCoroutine(Show(type));
		}

		IEnumerator Show(CornerSlideType type)
		{
			var watcher = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
			yield return watcher.coroutine;

			AvatarFrameRenderer.Instance.Show(type, padding, () => { });
		}

		public void Remove()
		{
			StartCoroutine(RemoveStars(int.Parse(StarsField.text)));
		}

		public void Hide()
		{
			StartCoroutine(ToggleOff());
		}

		IEnumerator AddStars(int value)
		{
			var watcher = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
			yield return watcher.coroutine;
			AvatarFrameRenderer.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () =>
			{
				AvatarFrameRenderer.Instance.IncrementStars(value, StarSource.SurpriseryGame, Source.position, () =>
				{
				});
			});
		}

		IEnumerator RemoveStars(int value)
		{
			var watcher = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
			yield return watcher.coroutine;
			AvatarFrameRenderer.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () =>
			{
				AvatarFrameRenderer.Instance.DecreaseStars(value, StarUsers.DrawAndPaint, Source.position, () =>
				{
				});
			});
		}

		public IEnumerator ToggleOff()
		{
			var watcher = this.StartCoroutine<AvatarFrameRenderer>(AvatarFrameRenderer.WaitForInstance());
			yield return watcher.coroutine;
			AvatarFrameRenderer.Instance.Hide(() => { });
		}

		public void Unload()
		{
			// Skipped when no instance is present.
			if (AvatarFrameRenderer.IsInstanciated)
			{
				AvatarFrameRenderer.Instance.Unload();
			}
		}
	}
}
