/*
 * Detects a physical toy on the touchscreen by its three contact points. When at least three
 * touches are down and every interior angle of the triangle formed by the first three lies between
 * MinAngle and MaxAngle, it reports detection at their average position. Detection stays latched
 * until all touches lift, and a new detection needs more than 0.5 s since the last one. With
 * ContinuousDetection set, larger moves of the center are also reported. The P key fires the
 * detect event with Vector2.zero.
 */
using UnityEngine;
using FluxUnity;
using UnityEngine.Events;

namespace FlyAngry
{
	public class PhysicalToyInterface : MonoBehaviour
	{
		public float MinAngle = 50f;
		public float MaxAngle = 75f;

		public MyVvector2Event OnDetectEvent;
		public MyVvector2Event OnMoveEvent;
		public UnityEvent OnDetectionLostEvent;
		public bool ContinuousDetection;

		private int count = 1;
		private bool _ToyDetected;
		float d1Avg, d2Avg, d3Avg;
		private Vector2 _LastPoint;
		private float _LastDetectTime;

		void OnEnable()
		{
			_ToyDetected = false;
			_LastDetectTime = 0;
		}

		// Update is called once per frame
		void Update()
		{
			if (Input.GetKeyUp(KeyCode.P))
			{
				if (OnDetectEvent != null)
				{
					OnDetectEvent.Invoke(Vector2.zero);
				}
			}

			if (Input.touchCount > 2)
			{
				var dist1 = (Input.touches[0].position - Input.touches[1].position);
				var dist2 = (Input.touches[0].position - Input.touches[2].position);
				// m1, m2 and m3 are the triangle's angles at each touch, so they sum to 180. With
				// the default 50 to 75 range, 60/60/60 passes, as does 50/55/75.
				var m1 = Vector2.Angle(dist1, dist2);

				dist1 = (Input.touches[1].position - Input.touches[0].position);
				dist2 = (Input.touches[1].position - Input.touches[2].position);
				var m2 = Vector2.Angle(dist1, dist2);

				dist1 = (Input.touches[2].position - Input.touches[0].position);
				dist2 = (Input.touches[2].position - Input.touches[1].position);
				var m3 = Vector2.Angle(dist1, dist2);

				if (m1 >= MinAngle && m1 <= MaxAngle &&
					m2 >= MinAngle && m2 <= MaxAngle &&
					m3 >= MinAngle && m3 <= MaxAngle)
				{
					if (!_ToyDetected && Time.time - _LastDetectTime > 0.5f)
					{
						_LastDetectTime = Time.time;
						_ToyDetected = true;
						_LastPoint = GetMiddlePoint();
						ABDispatcher.Instance.Dispatch(new ToyDetected());
						if (OnDetectEvent != null)
						{
							OnDetectEvent.Invoke(_LastPoint);
						}
					}
				}
			}
			else if (Input.touchCount == 0 && _ToyDetected)
			{
				_ToyDetected = false;
				if (OnDetectionLostEvent != null)
				{
					OnDetectionLostEvent.Invoke();
				}
				Debug.LogError("Lost detection " + Input.touchCount);
			}


			if (_ToyDetected && ContinuousDetection)
			{
				var mp = GetMiddlePoint();
				if (OnMoveEvent != null && mp != _LastPoint)
				{
					// Small jitter is ignored: a move event fires only when the center has shifted
					// more than 50 screen pixels from the last reported point.
					if ((mp - _LastPoint).magnitude > 50)
					{
						OnMoveEvent.Invoke(mp);
						_LastPoint = mp;
					}
				}
			}
		}

		private Vector2 GetMiddlePoint()
		{
			if (Input.touchCount == 0)
			{
				Debug.LogError("Tried to calculate mid of touches, but there are no touches");
				return Vector2.zero;
			}

			// Only the first three touches are averaged, so extra fingers beyond those do not
			// shift the center.
			var calcTouchCount = Mathf.Clamp(Input.touchCount, 1, 3);

			var midVec = Vector2.zero;

			for (int i = 0; i < calcTouchCount; i++)
			{
				midVec += Input.touches[i].position;
			}

			midVec /= calcTouchCount;

			return midVec;
		}
	}
}
