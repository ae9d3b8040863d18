/*
 * Fan obstacle that pushes birds in its trigger along its up axis with ForceDrag. Initialize takes
 * the force and length from FanParameters, or uses 5000 and 150 without them. Reset then sizes the
 * trigger box and wind particles to DragLength and starts the fan animation.
 */
using UnityEngine;

namespace FlyAngry
{
	public class FanControl : Spawnable
	{
		public BoxCollider DrafTrigger;
		public ParticleSystem WindParticles;
		public Animator FanAnimator;

		public float ForceDrag;
		public float MaxDragAngle;
		public float DragLength;


		void Start()
		{
			Reset();
		}

		public override void Initialize(ISpawnPointParameters sParameters)
		{
			base.Initialize(sParameters);

			FanParameters fp = sParameters as FanParameters;
			if (fp != null)
			{
				ForceDrag = fp.ForceDrag;
				DragLength = fp.DragLength;
			}
			else
			{
				ForceDrag = 5000;
				DragLength = 150f;
			}

			Reset();
		}
		[Sirenix.OdinInspector.ShowInInspectorAttribute]
		private void DebugStart()
		{
			// Fixed test values, giving half the default force and a shorter reach.
			Initialize(new FanParameters()
			{
				DragLength = 100,
				ForceDrag = 2500
			});
			WindParticles.gameObject.SetActive(true);
			FanAnimator.SetTrigger("Start");
		}

		public void Reset()
		{
			Vector3 v = DrafTrigger.center;
			// Lengths are divided by the object's scale to stay in world units. For example,
			// DragLength 150 at scale 1 gives a center of 75.1 and a height of 150, so the box
			// begins 0.1 above the fan.
			v.y = DragLength * 0.5f / transform.localScale.y + 0.1f;
			DrafTrigger.center = v;

			v = DrafTrigger.size;
			v.y = DragLength / transform.localScale.z;
			DrafTrigger.size = v;

			var main = WindParticles.main;
			// 0.02 seconds of lifetime per unit of length, so 150 gives 3 seconds.
			main.startLifetime = DragLength * 0.02f;



			var shape = WindParticles.shape;
			// The emitter area is 30 times the object's x and z scale.
			shape.scale = new Vector3(transform.localScale.x * 30, transform.localScale.z * 30, 1);

			WindParticles.gameObject.SetActive(true);
			FanAnimator.SetTrigger("Start");
		}

		public void TriggerCallback(Collider other)
		{
			BaseFlier bird = other.gameObject.GetComponent<BaseFlier>();
			if (bird != null)
			{
				// Each callback applies the full force along the fan's current up direction.
				Vector3 f = transform.up * ForceDrag;
				bird.Drag(f);
			}
		}
	}
}
