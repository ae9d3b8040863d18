/*
 * Flies one star trail between two positions over 2 seconds with a DOTween sequence and a sound,
 * calling back when the sequence completes.
 */
using DG.Tweening;
using UnityEngine;

namespace PeldaNor
{
	public class AvatarStarTrail : MonoBehaviour
	{
		public Transform StarChild;

		AudioSource m_Pling;

		public void MoveTo(Vector3 from, Vector3 target, TweenCallback callback)
		{
			RectTransform rt = GetComponent<RectTransform>();
			transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			transform.localRotation = new Quaternion(0, 0, 0, 1);
			StarChild.localScale = Vector3.one;
			// Placing the transform at the target first turns that point into the anchoredPosition
			// the tween needs, before moving to the start.
			transform.position = target;
			var targetPos = rt.anchoredPosition;
			transform.position = from;

			gameObject.SetActive(true);

			// Random jump height between -1.5 and 1.5, so each star arcs differently, up or down.
			var offset = Random.Range(-1.5f, 1.5f);
			Sequence mySequence = DOTween.Sequence();
			mySequence.Insert(0, rt.DOAnchorPos(targetPos, 2f));
			mySequence.Insert(0, StarChild.DOLocalJump(Vector3.zero, offset, 1, 2));
			mySequence.Insert(0, StarChild.DOLocalRotate(new Vector3(0, 0, 180), 2f, RotateMode.LocalAxisAdd));
			// Shrinks over the last 0.5 of the 2 seconds.
			mySequence.Insert(1.5f, StarChild.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f));
			mySequence.Play().OnComplete(callback);

			// The AudioSource is fetched once and cached.
			if (m_Pling == null)
			{
				m_Pling = GetComponent<AudioSource>();
			}
			m_Pling.Play();
		}
	}
}
