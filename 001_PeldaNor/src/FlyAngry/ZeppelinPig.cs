/*
 * An enemy run as a state machine in FixedUpdate. Idle waits at a local offset until the current
 * bird comes within twice ActivationDistance along z. Deploying moves it to its parent at
 * InOutSpeed and then detaches it. Attacking follows the bird and drops mines every ReloadTime for
 * ChaseTime seconds. Leaving climbs until y reaches 500, then the object returns to the pool. Once
 * activated, the bird's death despawns it at once.
 */
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
	public class ZeppelinPig : Spawnable
	{
		public GameObject MinePrefab;

		public Transform BombSpawnPoint;
		public float MinHeight = 170;

		public int ChaseTime = 30;
		public float ReloadTime = 3;
		public int Ammo;
		public float ActivationDistance = 250.0f;

		public float InOutSpeed = 150;

		public BaseFlier _Target;
		private float _LastFire;

		public override bool SelfDespawn
		{
			get
			{
				return Activated;
			}
		}

		public bool Activated
		{
			get
			{
				return _State != ZeppelinState.Idle;
			}
		}

		public override void Initialize(ISpawnPointParameters sParameters)
		{
			base.Initialize(sParameters);

			_State = ZeppelinState.Idle;

			// Starts 600 above and ActivationDistance behind its parent; Deploying later moves it
			// to the parent's origin.
			transform.localPosition = new Vector3(0, 600, -ActivationDistance);
		}

		enum ZeppelinState
		{
			Idle,
			Deploying,
			Attacking,
			Leaving
		}

		private ZeppelinState _State;
		private float _StartTime;

		private float _dt;

		private float _MaxSpeed;

		private float _CurrentHeightTarget;

		void FixedUpdate()
		{
			if (Activated && FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird != null && FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.IsDead)
			{
				Despawn();
				return;
			}

			switch (_State)
			{
				case ZeppelinState.Idle:
					if (FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird != null && !FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.IsDead
					    && transform.position.z - FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.transform.position.z < ActivationDistance * 2.0f)
					{
						_Target = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird;
						_State = ZeppelinState.Deploying;

						// Top speed is recorded once, at activation, and later caps the forward
						// speed.
						_MaxSpeed = _Target.MovementHandler.MaxVelocity.magnitude;
					}
					break;
				case ZeppelinState.Deploying:

					if (_Target == null || FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.IsDead)
					{
						FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject);
						return;
					}

					// An exact comparison works because MoveTowards lands exactly on its target
					// once that target is within one step.
					if (transform.localPosition == Vector3.zero)
					{
						_LastFire = Clock.ClockTime;
						_StartTime = Clock.ClockTime;

						// Detaching stops the parent from carrying it, so Attacking moves it in
						// world space.
						transform.SetParent(null);
						_State = ZeppelinState.Attacking;
					}
					else
					{
						transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, Clock.FixedDeltaTime * InOutSpeed);
					}
					break;
				case ZeppelinState.Attacking:
					if (_Target == null || FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.IsDead)
					{
						FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject);
						return;
					}

					// The chase time counts from detaching, in Clock time, and includes any frames
					// spent waiting below.
					if (Clock.ClockTime - _StartTime >= ChaseTime)
					{
						Debug.LogError("Bombed too much, leaving now");
						_State = ZeppelinState.Leaving;
						return;
					}

					// When it is more than ActivationDistance ahead of the bird, it holds still
					// until the bird catches up.
					if (transform.position.z - FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.transform.position.z > ActivationDistance)
						return;

					Vector3 newPos = transform.position;

					// The clamp keeps it from moving backward and from outrunning the speed
					// recorded at activation.
					newPos.z += Mathf.Clamp(_Target.MovementHandler.Speed, 0, _MaxSpeed) * Clock.FixedDeltaTime;

					newPos.x = Mathf.MoveTowards(newPos.x, _Target.transform.position.x, Clock.FixedDeltaTime * 25.5f);

					if (ChunkManager.Instance != null && ChunkManager.Instance.CurrentChunk != null)
					{
						BaseChunk current = ChunkManager.Instance.CurrentChunk;
						BaseChunk next = ChunkManager.Instance.NextChunk;

						// Once past the midpoint of the current chunk with a higher chunk next, it
						// aims for the next height. A chunk at z 1000 with length 400 switches
						// after z 1200; with a next height of 150, the target is 180 and it climbs
						// toward 200.
						if (next != null && current.FlightHeight < next.FlightHeight && newPos.z > current.Length * 0.5f + current.transform.position.z)
						{
							_CurrentHeightTarget = next.FlightHeight + 30.0f;
						}
						else
						{
							_CurrentHeightTarget = current.FlightHeight + 30.0f;
						}

						newPos.y = Mathf.MoveTowards(newPos.y, _CurrentHeightTarget + 20, Clock.FixedDeltaTime * 125.0f);
					}
					else
					{
						// Without chunk data, it holds a fixed height of 300.
						newPos.y = Mathf.MoveTowards(newPos.y, 300, Clock.FixedDeltaTime * 125.0f);
					}

					transform.position = newPos;

					// Mines drop only after ReloadTime has passed, at MinHeight or above, and
					// while the bird lives.
					if (Clock.ClockTime - _LastFire > ReloadTime && transform.position.y >= MinHeight && !FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.IsDead)
					{
						_LastFire = Clock.ClockTime;
						FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Spawn(MinePrefab, BombSpawnPoint.position, Quaternion.identity);
					}
					break;

				case ZeppelinState.Leaving:
					_dt += Clock.FixedDeltaTime * 1.0f;

					if (_Target == null || transform.position.y >= 500)
					{
						FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject);
						return;
					}

					Vector3 tPos = transform.position;

					tPos.z += InOutSpeed * Clock.FixedDeltaTime;
					// It climbs toward 600 but is despawned as soon as y reaches 500.
					tPos.y = Mathf.MoveTowards(tPos.y, 600, Clock.FixedDeltaTime * InOutSpeed);

					transform.position = tPos;


					break;

			}
		}
	}
}
