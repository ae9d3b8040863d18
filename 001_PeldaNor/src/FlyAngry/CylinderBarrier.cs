/*
 * Moving barrier that shuttles CylinderRoot between local heights 4 and 26 while spinning it about
 * RotationAxis. Enabling it starts the climb from the bottom. On reaching an end it pauses for
 * EdgeDelay seconds through Invoke, and then ResumeTravel reverses direction.
 */
using UnityEngine;

namespace FlyAngry
{
	public class CylinderBarrier : Barrier
	{
		 /// <summary>
		 /// The Fixed states are pauses at an end, named for the direction travel resumes in.
		 /// </summary>
		 enum CyState
		{
			None,
			FixedGoingUp,
			FixedGoingDown,
			GoingUp,
			GoingDown
		}
		public Transform CylinderRoot;
		public Vector3 RotationAxis;
		public float RotSpeed;
		public float TransSpeed;
		public float EdgeDelay;

		private bool _CanRotate;
		private CyState _State;
		private float _CurSpeed;

		private static Vector3 TopPosition = new Vector3(0, 26, 0);
		private static Vector3 BottomPosition = new Vector3(0, 4, 0);

		void OnEnable()
		{
			_CanRotate = true;
			CylinderRoot.localPosition = BottomPosition;

			_State = CyState.GoingUp;
			_CurSpeed = 0;
		}

		void FixedUpdate()
		{
			switch (_State)
			{
				case CyState.GoingUp:
					{
						// _CurSpeed is the Lerp fraction and grows every step, so the motion eases
						// toward the target. For example, TransSpeed 1 with fixed steps of 0.02
						// reaches a fraction of 1 after 50 steps, and the position then lands
						// exactly on the target.
						_CurSpeed += Clock.FixedDeltaTime * TransSpeed;
						CylinderRoot.localPosition = Vector3.Lerp(CylinderRoot.localPosition, TopPosition, _CurSpeed);

						// Unity's Vector3 equality allows a tiny tolerance, so an arrival
						// registers before the fraction reaches 1.
						if (CylinderRoot.localPosition == TopPosition)
						{
							_State = CyState.FixedGoingDown;
							Invoke("ResumeTravel", EdgeDelay);
						}
					}
					break;
				case CyState.GoingDown:
					{
						_CurSpeed += Clock.FixedDeltaTime * TransSpeed;
						CylinderRoot.localPosition = Vector3.Lerp(CylinderRoot.localPosition, BottomPosition, _CurSpeed);

						if (CylinderRoot.localPosition == BottomPosition)
						{
							_State = CyState.FixedGoingUp;
							Invoke("ResumeTravel", EdgeDelay);
						}
					}
					break;
			}

			if (_State != CyState.None)
			{
				// Spinning continues during the pauses, because only None stops it and this class
				// never assigns None.
				CylinderRoot.Rotate(RotationAxis * RotSpeed * Clock.FixedDeltaTime);
			}
		}

		void ResumeTravel()
		{
			// Resetting the fraction restarts the easing for the next leg.
			_CurSpeed = 0;

			if (_State == CyState.FixedGoingDown)
			{
				_State = CyState.GoingDown;
			}
			else if (_State == CyState.FixedGoingUp)
			{
				_State = CyState.GoingUp;
			}
		}
		public void OnTrigger(Collider other)
		{
			if (other.CompareTag("Bird"))
			{
				_CanRotate = false;
			}
		}
	}

}
