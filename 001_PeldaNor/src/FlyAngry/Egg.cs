/*
 * Collectable egg that spins on the world clock and, once magnetized, flies in two phases. First
 * it chases a point just ahead of its target while shrinking. On arrival it plays a pickup effect,
 * attaches to the main camera, and then glides in camera space to the on-screen egg anchor.
 * Arriving there dispatches EggCollected with its 10 points and hides it; it returns to the pool
 * half a second later.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
	public class Egg : MonoBehaviour, ICollectable
	{
		public AudioSource SoundSource;

		public int Points				{ get { return 10; } }
		public CollectableType Type		{ get { return CollectableType.Egg; } }

		public Transform Target			{ get; private set; }
		public GameObject GameObject	{ get { return gameObject; } }
		public bool Activated			{ get; private set; }

		private bool _Orbit;
		private Vector3 _StartPos;
		private Vector3 _RotAxis;
		private Clock _Clock;
		private BaseCollectibleContainer _Container;
		public string pName;
		private float _tLerp;

		/// <summary>
		/// Reset has to run before Update, which reads _Clock. The Clock component is added once
		/// and reused on every reuse from the pool.
		/// </summary>
		public void Reset(BaseCollectibleContainer container)
		{
			_Container = container;
			if (_Clock == null)
			{
				_Clock = gameObject.AddComponent<Clock>();
			}

			_Clock.InitalizeClock(ClockGroup.World);


			Target = null;
			_Orbit = false;
			Activated = false;
			transform.localScale = new Vector3 (5, 5, 5);
		}

		void Update()
		{
			transform.Rotate(0, _Clock.DeltaTime * 100, 0);

			if (Target != null && Activated)
			{
				// The target point is recomputed each frame, 2 units along the target's forward,
				// so a moving target is followed.
				Vector3 targetPos = Target.position + Target.forward * 2;

				// _tLerp counts seconds since StartMagnet across both phases. It is the scale Lerp
				// fraction, so the scale reaches exactly 0.5 once a second has passed.
				_tLerp += Time.deltaTime;

				transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * 200);
				transform.localScale = Vector3.Lerp(transform.localScale, new Vector3 (.5f, .5f, .5f), _tLerp);

				if (transform.position == targetPos)
				{
					ParticleSystem p = FlyAngryStore.Instance.MainPool.Spawn(PrefabListing.Instance.PickupEffectPrefab).GetComponent<ParticleSystem>();
					p.transform.SetParent(Target, false);
					p.transform.localPosition = new Vector3(0, 0, -2);
					p.Play();

					Target = null;
					// Clearing Target while Activated stays true moves the egg into the camera
					// phase on the next frame.
					_Orbit = false;

					// Parenting keeps the world position, so from here on localPosition is
					// camera-relative.
					transform.SetParent(Camera.main.transform);
					SoundSource.Play ();
				}
			}
			else if(Activated)
			{
				Transform t = FlyAngryStore.Instance.EggAnchorRT.transform;
				Vector3 targetPos = t.position;
				// With z = 10, the anchor's position is read as screen coordinates and projected
				// 10 units in front of the camera. It is then brought into camera-local space to
				// match localPosition.
				targetPos.z = 10;
				targetPos = Camera.main.ScreenToWorldPoint( targetPos );
				targetPos = Camera.main.transform.InverseTransformPoint(targetPos);
				transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPos, Time.deltaTime * 25);
				_tLerp += Time.deltaTime;
				transform.localScale = Vector3.Lerp(transform.localScale, new Vector3 (.5f, .5f, .5f), _tLerp);
				
				if (transform.localPosition == targetPos)
				{
					FluxUnity.FluxDispatcher<ABDispatcher>.Instance.Dispatch (new EggCollected() { EggPower = Points});

					// Zero scale hides the egg during the half-second wait before it returns to
					// the pool.
					transform.localScale = Vector3.zero;

					_Clock.Unregister();
					StartCoroutine(Despawn());

					// Clearing Activated stops both branches, so the event is dispatched only
					// once.
					Activated = false;
				}
			}
		}

		IEnumerator Despawn()
		{
			yield return new WaitForSeconds(.5f);

			FlyAngryStore.Instance.MainPool.Despawn(gameObject);
		}

		public void StartMagnet(Transform target)
		{
			// Repeated magnet calls are ignored once the egg is flying.
			if (Activated)
			{
				return;
			}

			if (_Container != null)
			{
				_Container.Remove(this);
			}

			// Reads transform.parent, so the egg must still be parented here.
			pName = transform.parent.gameObject.name;

			Activated = true;
			Target = target;
			_StartPos = transform.position;

			transform.SetParent(null, true);
			_tLerp = 0;
		}
	}
}
