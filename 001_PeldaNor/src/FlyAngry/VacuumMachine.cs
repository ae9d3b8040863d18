/*
 * Pushes fliers inside a trigger box along its own negative up axis. Initialize takes force and
 * length from FanParameters, or uses 3000 and 180 when none are given. Reset then stretches the
 * trigger and moves the particles to match the length. TriggerCallback applies the force.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace FlyAngry
{
	public class VacuumMachine : Spawnable
	{
		public BoxCollider DrafTrigger;
		public ParticleSystem WindParticles;

		public float ForceDrag;
		public float MaxDragAngle;
		public float DragLength;

		public bool Destroyable
		{
			get
			{
				return true;
			}
		}

		void Start()
		{
			Reset();
		}

		public override void Initialize(ISpawnPointParameters sParameters)
		{
			base.Initialize(sParameters);
			FanParameters fParameters = sParameters as FanParameters;

			if (fParameters != null)
			{
				ForceDrag = fParameters.ForceDrag;
				DragLength = fParameters.DragLength;
			}
			else
			{
				ForceDrag = 3000;
				DragLength = 180;
			}

			Reset();
		}

		[ShowInInspector]
		void DebugStart()
		{
			Initialize(new FanParameters() { DragLength = 100, ForceDrag = 2500});
			WindParticles.gameObject.SetActive(true);
		}

		public void Reset()
		{
			Vector3 tPos = DrafTrigger.center;
			// Box size and center are in local units, so dividing by scale keeps the world length
			// at DragLength. With length 180 and scale 2, the size is 90 and the center is 45.1.
			tPos.y = DragLength * 0.5f / transform.localScale.y + 0.1f;
			DrafTrigger.center = tPos;

			tPos = DrafTrigger.size;
			tPos.y = DragLength / transform.localScale.y;
			DrafTrigger.size = tPos;
				
			var shape = WindParticles.main;
			// Particles sit 40 units past the end of the drag length.
			WindParticles.transform.localPosition = new Vector3(0, DragLength + 40, 0);
		}

		public void TriggerCallback(Collider other)
		{
			BaseFlier flier = other.gameObject.GetComponent<BaseFlier>();

			if (flier != null)
			{
				// Abs keeps the direction toward negative local up even when ForceDrag is
				// negative.
				var dragForce = -transform.up * Mathf.Abs(ForceDrag);

				flier.Drag(dragForce);
			}
		}
	}
}
