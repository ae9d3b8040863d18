/*
 * Collectable worth 200 points that runs ahead of the current bird. It waits out of sight until
 * the bird comes near along z, descends onto its spawn point, detaches, and flees toward points
 * picked by sphere-cast scans. When ChaseTime runs out it climbs away and is despawned.
 * StartMagnet during the run attaches it to the bird, where it shrinks in and dispatches
 * EggCollected on reaching the bird's origin. Every state except Idle counts as Activated and as
 * self-despawning.
 */
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
	public class EggBasket : Spawnable, ICollectable
	{
		/// <summary>
		/// Fraction of chase speed lost per second while the basket is more than 40 units ahead.
		/// </summary>
		public float SpeedDecayPercentage = .01f;
		private float _SpeedPercentage = 1;

		public float ActivationDistance = 50;
		public float MinimumHeight = 100;
		public int RandomMax = 500;
		public int ChaseTime = 30;
		public float InOutSpeed = 150;

		private float _MatchHeight = 150;

		/// <summary>
		/// Total sweep widths in degrees, stepped in angle/segments increments by ScanNextPoint.
		/// </summary>
		public float HSweepAngle = 90;
		public float VSweepAngle = 45;

		public int HSweepSegments = 20;
		public int VSweepSegments = 3;

		public Transform _Target;

		private float _Direction;
		private float _DirectionTime;

		private Vector3 _RotAxis;
		private bool _Orbit;
		private Vector3 _StartPos;
		private float _dt;
		private float _LastDirectionChange;
		private float _StartTime;
		private bool Initialized;
		/// <summary>
		/// Scale the basket shrinks toward while magnetized.
		/// </summary>
		private static Vector3 _ScaleSize = new Vector3(.05f, .05f, .05f);

		public override bool SelfDespawn { get { return Activated; } }

		public int Points { get { return 200; } }
		public CollectableType Type { get { return CollectableType.EggBasket; } }
		public GameObject GameObject { get { return gameObject; } }

		private enum BasketState
		{
			Idle,
			Deploying,
			Running,
			Magnetized,
			Dispersing
		}
		private BasketState _State;
		public bool Activated { get { return _State != BasketState.Idle; } }
		private float _Speed;
		private float _LastScan;
		private Vector3? _TPos;
		public override void Initialize(ISpawnPointParameters sParameters)
		{
			base.Initialize(sParameters); 

			_SpeedPercentage = 1;
			_Direction = 0;
			_State = BasketState.Idle;
			// Starts 600 units up and ActivationDistance behind the spawn point. With the
			// defaults, Deploying covers the roughly 602 units back to the origin at 150 per
			// second, in about 4 seconds.
			transform.localPosition = new Vector3(0, 600, -ActivationDistance);
			transform.localScale = Vector3.one;
		}

		public void Reset(BaseCollectibleContainer container)
		{
		}

		void FixedUpdate()
		{
			// Once activated, a dead bird ends the basket at once, whatever its state.
			if (Activated && FlyAngryStore.Instance.CurrentBird != null && FlyAngryStore.Instance.CurrentBird.IsDead)
			{
				Despawn();
				return;
			}

			switch (_State)
			{
				case BasketState.Idle:
					{
						if (FlyAngryStore.Instance.CurrentBird != null && !FlyAngryStore.Instance.CurrentBird.IsDead)
						{
							// Positive when the basket is ahead of the bird. The test also passes
							// when the bird is already past it, so deployment starts within 100
							// units with the default distance.
							float deltaZ = transform.position.z - FlyAngryStore.Instance.CurrentBird.transform.position.z;

							if (deltaZ < ActivationDistance * 2)
							{
								_Target = FlyAngryStore.Instance.CurrentBird.transform;
								// The chase speed is fixed at deployment as 1.2 times the bird's
								// maximum velocity.
								_Speed = FlyAngryStore.Instance.CurrentBird.MovementHandler.MaxVelocity.magnitude * 1.2f;
								_State = BasketState.Deploying;
							}
						}
					}
					break;
				case BasketState.Deploying:
					{
						if (_Target == null || FlyAngryStore.Instance.CurrentBird.IsDead)
						{
							FlyAngryStore.Instance.MainPool.Despawn(gameObject);
							return;
						}

						// MoveTowards lands exactly on zero, so the equality ends deploying.
						// Unparenting keeps the world position and frees the basket from its spawn
						// point.
						if (transform.localPosition == Vector3.zero)
						{
							_StartTime = Clock.ClockTime;
							transform.SetParent(null);

							_SpeedPercentage = 1.2f;

							_State = BasketState.Running;
						}
						else
						{
							transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, Clock.FixedDeltaTime * InOutSpeed);
						}
					}
					break;
				case BasketState.Running:
					{
						if (_Target == null || FlyAngryStore.Instance.CurrentBird.IsDead)
						{
							FlyAngryStore.Instance.MainPool.Despawn(gameObject);
							return;
						}

						float distance = transform.position.z - _Target.position.z;

						// While the basket is far ahead, it waits and keeps restarting its timers,
						// so ChaseTime and the 5-second magnet delay count only while the bird is
						// within range.
						if (distance > ActivationDistance)
						{
							_LastDirectionChange = Clock.ClockTime;
							_StartTime = Clock.ClockTime;
							return;
						}
						else if (distance < -ActivationDistance)
						{
							FlyAngryStore.Instance.MainPool.Despawn(gameObject);
							return;
						}
						else if (Clock.ClockTime - _StartTime >= ChaseTime)
						{
							_dt = 0;
							_State = BasketState.Dispersing;
						}
						else
						{
							Vector3 tPos = transform.position;
							tPos.z += _Speed * Clock.FixedDeltaTime * _SpeedPercentage;

							// From the starting 1.2, a decay of 0.01 leaves 1.1 after 10 seconds
							// spent more than 40 ahead. Coming within 40 units snaps the factor
							// back to 1.
							if (distance > 40)
							{
								_SpeedPercentage -= SpeedDecayPercentage * Clock.FixedDeltaTime;
							}
							else
							{
								_SpeedPercentage = 1;
							}

							if (_TPos.HasValue)
							{


								// The step size follows the bird's current speed, not _Speed.
								transform.position = Vector3.MoveTowards(transform.position, _TPos.Value, Clock.FixedDeltaTime * FlyAngryStore.Instance.CurrentBird.MovementHandler.Speed * _SpeedPercentage);


								// Rescans at most once per second of Time.time. The first scan
								// happens on a frame without movement.
								if (Time.time - _LastScan > 1)
								{
									_TPos = ScanNextPoint();
								}

								Debug.DrawLine(transform.position, _TPos.Value, Color.red);
							}
							else
							{
								_TPos = ScanNextPoint();
							}
						}
					}
					break;
				case BasketState.Magnetized:
					{
						// _dt reaches 1 after one second of fixed steps, so the scale converges
						// quickly. The position uses only 5% of _dt and closes in more slowly.
						_dt += Clock.FixedDeltaTime * 1;
						transform.localScale = Vector3.Slerp(transform.localScale, _ScaleSize, _dt);
						transform.localPosition = Vector3.Slerp(transform.localPosition, Vector3.zero, _dt*0.05f);

						// Capture happens within 0.5 units of the bird's origin (squared distance
						// under 0.25).
						if ((Vector3.zero - transform.localPosition).sqrMagnitude < .25f)
						{
							_Target = null;
							_Orbit = false;
							Debug.LogError("ghost captured!");

							FluxUnity.FluxDispatcher<ABDispatcher>.Instance.Dispatch(new EggCollected() { EggPower = Points });

							gameObject.SetActive(false);
							FlyAngryStore.Instance.MainPool.Despawn(gameObject);
						}
					}
					break;
				case BasketState.Dispersing:
					{
						_dt += Clock.FixedDeltaTime * 1;

						// Ends once the basket has climbed to y 500 or the target is gone. Until
						// then it flies forward at 200 per second, rising toward y 600 at 50.5 per
						// second and facing its heading.
						if (_Target == null || transform.position.y >= 500)
						{
							FlyAngryStore.Instance.MainPool.Despawn(gameObject);
							return;
						}

						Vector3 tPos = transform.position;
						tPos.z += 200 * Clock.FixedDeltaTime;
						tPos.y = Mathf.MoveTowards(tPos.y, 600, Clock.FixedDeltaTime * 50.5f);
						transform.LookAt(tPos);

						transform.position = tPos;
					}
					break;
			}

		}

		/// <summary>
		/// Sweeps a grid of pitch and yaw directions from the current position and sphere-casts
		/// along each one. The farthest acceptable hit wins, and the result is a point 100 units
		/// back from it along the ray. With the defaults the rows are pitches -22, -7 and 8 (step
		/// 15) and the columns are yaws -45 to 43 (step 4), giving 69 casts in all.
		/// </summary>
		private Vector3 ScanNextPoint()
		{
			_LastScan = Time.time;

			Vector3 targetPoint = transform.position;
			float curBest = 0;
			bool foundBest = false;

			int vMin = (int)-VSweepAngle / 2;
			int vMax = (int)VSweepAngle / 2;
			int vSegAngle = (int)VSweepAngle / VSweepSegments;

			int hMin = (int)-HSweepAngle / 2;
			int hMax = (int)HSweepAngle / 2;
			int hSegAngle = (int)HSweepAngle / HSweepSegments;

			Vector3 startPoint = transform.position;

			for (int i = vMin; i < vMax; i += vSegAngle)
			{
				for (int j = hMin; j < hMax; j += hSegAngle)
				{
					Vector3 cp = startPoint;
					
					Vector3 tPos = Quaternion.Euler(i, j, 0) * Vector3.forward;

					// Because cp equals startPoint, this reduces to the swept direction, and the
					// next line normalizes it.
					tPos = cp + tPos.normalized * 5 - startPoint;

					Vector3 newPos = tPos.normalized;

					RaycastHit info;
					if (Physics.SphereCast(startPoint, 2, newPos, out info))
					{
						// Only hits above y 24 and within 125 of x = 0 count, and they must be
						// more than 10 units away (squared distance over 100).
						if (info.point.y > 24 && Mathf.Abs(info.point.x) < 125)
						{
							tPos = info.point - startPoint;

							float mag = tPos.sqrMagnitude;

							if (mag > curBest && mag > 100)
							{
								foundBest = true;
								curBest = mag;
								targetPoint = info.point - newPos * 100;
							}
						}
					}
				}
			}

			if (!foundBest)
			{
				// With no usable hit, the basket heads 100 units straight along world z.
				targetPoint = startPoint + (Vector3.forward * 100);
			}

			return targetPoint;
		}

		/// <summary>
		/// Returns a flight height near tPos. If the path from curpoint is blocked, it probes down
		/// from above and up from below at tPos. It then prefers 5 under a closer overhead surface
		/// above y 24, or otherwise the ground clamped to MinimumHeight..1000 plus 5. For example,
		/// ground at y 60 with MinimumHeight 100 gives 105.
		/// </summary>
		private float GetHeightAtPoint(Vector3 curpoint, Vector3 tPos)
		{
			RaycastHit info;
			if (Physics.Raycast(new Ray(curpoint, tPos - curpoint), out info, (tPos - curpoint).magnitude))
			{
				Vector3 probePos = tPos;
				probePos.y = transform.position.y + 500;
				if (Physics.Raycast(new Ray(probePos, Vector3.down), out info, 1500))
				{
					probePos.y = -500;
					RaycastHit info2;
					if (Physics.Raycast(new Ray(probePos, Vector3.up), out info2, 1500))
					{
						if ((info2.point - curpoint).magnitude < (info.point - curpoint).magnitude && info2.point.y > 24)
						{
							return info2.point.y -5;
						}
					}

					return Mathf.Clamp(info.point.y, MinimumHeight, 1000) + 5;
				}
			}

			// With a clear path, the result uses ground up to 200 below tPos, and falls back to
			// MinimumHeight.
			if (Physics.Raycast(new Ray(tPos, Vector3.down), out info, 200))
			{
				return Mathf.Clamp(info.point.y, MinimumHeight, 1000) + 5;
			}

			return MinimumHeight;
		}

		public void StartMagnet(Transform target)
		{
			// Magnetizing needs the run state, a target, and at least 5 seconds of chase clock.
			if (_State == BasketState.Running && _Target != null && Clock.ClockTime - _StartTime >= 5)
			{
				Debug.LogError("Activated");

				_State = BasketState.Magnetized;
				// Keeping the world position lets Magnetized pull it in from where it is.
				transform.SetParent(_Target, true);

				_StartPos = transform.localPosition;
			}
		}
	}
}
