/*
 * Builds, streams and tears down a procedural tower. Initialize takes a random number of stacked
 * TowerFloor pieces and up to three BuildingPigs from the shared pool, and sizes the BoxCollider
 * to the stack. Update compares the camera's ground-plane distance with two squared thresholds: it
 * fades near floors and toggles floors on or off only when the far threshold is crossed. Activate
 * moves the tower to a physics layer and schedules Delete, and Break pushes every floor body
 * outward and kicks every pig. Despawn returns everything to the pool, Delete destroys the tower
 * object, and _IsDeleting lets only the first of them run.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class BuildingTower : Spawnable, IBreakable
    {
        [SerializeField]
        public GameObject PartPrefab;

        [SerializeField]
        public GameObject StonePartPrefab;

        [SerializeField]
        public GameObject PigPrefab;

        [SerializeField]
        public List<Material> MaterialList;
        
        [SerializeField]
        public LayerMask ActivateLayer;

        public int ID { get; private set; }

        public bool Destroyed { get; private set; }

        private List<TowerFloor> _PartList;

        private List<BuildingPig> _PigList;
        
        /// <summary>
        /// Shared by all towers, so IDs count up from 1 across every tower started.
        /// </summary>
        private static int _Count = 0;
        /// <summary>
        /// Records whether floors are currently enabled, so Update calls SetActive only on a
        /// transition and not every frame.
        /// </summary>
        private bool _IsActive;

        /// <summary>
        /// Squared distances: 800000 is about 894 units for enabling floors, and 20000 is about 141
        /// units for transparency.
        /// </summary>
        private float _MaxDist = 800000f;
        private float _MaxDistTrans = 20000f;
        public bool Debugme = false;
        /// <summary>
        /// Update does nothing until Initialize or DebugBuild has filled the lists.
        /// </summary>
        private bool _Initialized;
        private bool _IsDeleting;


        void Start()
        {
            _Count++;
            ID = _Count;
            _IsActive = true;
        }
        public override void Despawn()
        {
            if (_IsDeleting)
                return;
            _IsDeleting = true;

            // Each floor is deactivated before it returns to the pool and reset afterwards; pigs
            // are only despawned and get their Reset when spawned again.
            for (int i = 0; i < _PartList.Count; i++)
            {
                _PartList[i].DeActivate();
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PartList[i].gameObject, 0f);
                _PartList[i].Reset();
            }
            
            for (int i = 0; i < _PigList.Count; i++)
            {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PigList[i].gameObject, 0f);
            }
            _PartList.Clear();
            _PigList.Clear();

            FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject, 0f);

        }

        void Update()
        {

            // After Break has run, fading and streaming stop, so broken floors stay as they are.
            if (!_Initialized || Destroyed)
            {
                return;
            }

            Vector3 bPos = transform.position;
            // Both heights are zeroed, so only horizontal distance counts and the camera's
            // altitude has no effect.
            bPos.y = 0f;

            Vector3 camPos = Camera.main.transform.position;
            camPos.y = 0;

            float sqrDist = (bPos - camPos).sqrMagnitude;

            if (Debugme)
            {
                Debug.LogError("D: " + sqrDist + " isActive: " + _IsActive);
            }

            // Each floor gets the distance and the limit, so its fading depends on how far into
            // the 20000 band the camera is.
            if (sqrDist <= _MaxDistTrans)
            {
                for (int i = 0; i < _PartList.Count; i++)
                {
                    _PartList[i].SetTransparent(sqrDist, _MaxDistTrans);
                }
            }

            // Example: a camera 1000 units away horizontally gives 1,000,000, which is above
            // 800000. Enabled floors are switched off once and stay off until the camera comes
            // back inside the threshold.
            if (sqrDist <= _MaxDist && !_IsActive)
            {
                _IsActive = true;
                for (int i = 0; i < _PartList.Count; i++)
                {
                    _PartList[i].gameObject.SetActive(true);
                }
            }
            else if (sqrDist > _MaxDist && _IsActive)
            {
                _IsActive = false;
                for (int i = 0; i < _PartList.Count; i++)
                {
                    _PartList[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the floor list from direct children only; deeper children are not picked up and
        /// the pig list is untouched.
        /// </summary>
        public void DetectParts()
        {
            _PartList = new List<TowerFloor>();
            for (int i = 0; i < transform.childCount; i++)
            {
                TowerFloor part = transform.GetChild(i).gameObject.GetComponent<TowerFloor>();
                if (part != null)
                {
                    _PartList.Add(part);
                }
            }
        }

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            // Starting inactive means the first Update within range explicitly enables the pooled
            // floors.
            _IsActive = false;
            _IsDeleting = false;
            int height;
            var tParams = sParameters as TowerParameters;
            if (tParams != null)
            {
                // Both bounds are clamped to 1..8 and the upper one is made inclusive, so
                // MinHeight 2 and MaxHeight 5 give 2 to 5 floors. Without TowerParameters the
                // result is 1 to 6 floors.
                height = Random.Range(Mathf.Clamp(tParams.MinHeight, 1, 8), Mathf.Clamp(tParams.MaxHeight, 1, 8) + 1);
            }
            else
            {
                height = Random.Range(1, 7);
            }
            
            _PartList = new List<TowerFloor>();
            _PigList = new List<BuildingPig>();
            // The floor at this index, from 0 to height-1, always gets a pig while the cap allows,
            // so every tower has at least one pig. Other floors get one with a chance of 4 in 10
            // (values 0..3 out of 0..9), and no more than three pigs are placed.
            var pigNumber = Random.Range(0, height);
            for (int i = 0; i < height; i++)
            {
                TowerFloor part = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Spawn(PartPrefab).GetComponent<TowerFloor>();
                part.transform.SetParent(transform, false);
                // Floors are stacked 24 units apart with integer jitter of -10..9 in x and -5..4
                // in z, and each is turned to a random yaw.
                Vector3 pos = new Vector3(Random.Range(-10, 10), i * 24, Random.Range(-5, 5));
                part.transform.localPosition = pos;
                Vector3 euler = part.transform.eulerAngles;
                euler.y = Random.Range(0, 360);
                part.transform.eulerAngles = euler;
                _PartList.Add(part);
                if (_PigList.Count < 3)
                {
                    if (Random.Range(0, 10) <= 3 || i == pigNumber)
                    {
                        BuildingPig pig = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Spawn(PigPrefab).GetComponent<BuildingPig>();
                        pig.transform.SetParent(transform, false);
                        pig.transform.localScale = PigPrefab.transform.localScale;
                        // The pig stands 4 units above the base of its floor, at the same jittered
                        // x and z.
                        pos.y += 4;
                        pig.transform.localPosition = pos;
                        pig.Reset();
                        _PigList.Add(pig);
                    }
                }
            }

            BoxCollider col = GetComponent<BoxCollider>();
            // The collider spans from the ground to the top of the stack: for height 3 it is 72
            // tall and centred at 36.
            col.size = new Vector3(32, height * 24, 32);
            col.center = new Vector3(0, height * 12, 0);

            _Initialized = true;

            
        }

        /// <summary>
        /// A variant of Initialize that instantiates instead of pooling, takes an explicit height
        /// and has no guaranteed pig, so a tower can come out with none.
        /// </summary>
        public void DebugBuild(int height)
        {
            _PartList = new List<TowerFloor>();
            _PigList = new List<BuildingPig>();
            for (int i = 0; i < height; i++)
            {
                TowerFloor part = Instantiate(PartPrefab).GetComponent<TowerFloor>();
                part.transform.SetParent(transform, false);
                Vector3 pos = new Vector3(Random.Range(-10, 10), i * 24, Random.Range(-5, 5));
                part.transform.localPosition = pos;
                Vector3 euler = part.transform.eulerAngles;
                euler.y = Random.Range(0, 360);
                part.transform.eulerAngles = euler;
                _PartList.Add(part);
                if (_PigList.Count < 3)
                {
                    if (Random.Range(0, 10) <= 3)
                    {
                        BuildingPig pig = Instantiate(PigPrefab).GetComponent<BuildingPig>();
                        pig.transform.SetParent(transform, false);
                        pig.transform.localScale = PigPrefab.transform.localScale;
                        pos.y += 4;
                        pig.transform.localPosition = pos;
                        pig.Reset();
                        _PigList.Add(pig);
                    }
                }
            }
            BoxCollider col = GetComponent<BoxCollider>();
            col.size = new Vector3(32, height * 24, 32);
            col.center = new Vector3(0, height * 12, 0);
            _Initialized = true;
        }

        public void Activate()
        {
            int layerIndex = 0;
            // Picks the lowest layer set in ActivateLayer: a mask of 256 gives layer 8, and an
            // empty mask stops at 31.
            while (layerIndex < 31 && (ActivateLayer.value & (1 << layerIndex)) == 0)
            {
                layerIndex++;
            }
            gameObject.layer = layerIndex;
            for (int i = 0; i < _PartList.Count; i++)
            {
                _PartList[i].Activate(layerIndex);
            }
            // Removes the tower 15 seconds after activation, unless Despawn or Delete has already
            // run.
            Invoke("Delete", 15f);
        }
        
        public void Break(Vector3 pos, float force)
        {
            // This guard means repeated hits blast the floors and kick the pigs only once.
            if (Destroyed)
            {
                return;
            }
            Destroyed = true;
            for (int i = 0; i < _PartList.Count; i++)
            {
                for (int j = 0; j < _PartList[i]._BodyList.Count; j++)
                {
                    // Each floor body is pushed away from the hit point with the given force,
                    // within a radius of 100.
                    _PartList[i]._BodyList[j].AddExplosionForce(force, pos, 100);
                }
            }

            for (int i = 0; i < _PigList.Count; i++)
            {
                // Pigs are kicked along the store's current movement direction, not away from the
                // hit point.
                _PigList[i].Kick(FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MovementDirection*2000);
            }
        }

        public void Delete()
        {
            if (_IsDeleting)
                return;
            _IsDeleting = true;
            for (int i = 0; i < _PartList.Count; i++)
            {
                _PartList[i].DeActivate();
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PartList[i].gameObject, 0f);
                _PartList[i].Reset();
            }

            for (int i = 0; i < _PigList.Count; i++)
            {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PigList[i].gameObject, 0f);
            }

            _PartList.Clear();
            _PigList.Clear();

            // Unlike Despawn, the tower object itself is destroyed rather than returned to the
            // pool.
            Destroy(gameObject);

        }
    }
}
