/*
 * Builds and tears down a pooled, randomly stacked building of floor, pillar and roof parts that
 * may carry up to three pigs. Initialize, the Spawnable override, takes parts and pigs from the
 * store's MainPool and stacks them on this transform. Update then fades the parts as the camera
 * comes within range along z. Break hides the parts and kicks the pigs once, while Activate and
 * Delete schedule a Despawn two seconds later that returns the parts and pigs to the pool. Spawn
 * and DebugBuild rebuild a stack outside that cycle and place no pigs.
 */
namespace FlyAngry {

    using FluxUnity;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    using Sirenix.OdinInspector;

    /// <summary>
    /// The stacking loops track the last middle part's type so that a pillar is only placed
    /// directly after a floor.
    /// </summary>
    public enum PigBuildingPartType {
        Floor,
        Pilar,
        Roof
    }


    public class PigBuilding : Spawnable, IBreakable {


        #region Attributes
        public List<GameObject> FloorPartPrefab;
        public List<GameObject> PilarPartPrefab;
        public List<GameObject> RoofPartPrefab;
        public GameObject PigPrefab;
        public LayerMask ActivateLayer;
        #endregion

        #region Private Variables
        private List<BasePigBuildingPart> _PartList;
        private List<BuildingPig> _PigList;
        /// <summary>
        /// Static, so it is shared by every building; each Start increments it, giving IDs 1, 2, 3
        /// in Start order.
        /// </summary>
        private static int _Count;
        private float _MaxDist = 800000f;
        /// <summary>
        /// Z distance to the camera below which parts begin to fade.
        /// </summary>
        private float _MaxDistTrans = 100;
        private bool _IsActive;
        public bool Debugme;
        private bool _Initialized;
        public List<AudioClip> DestructionSound;
        /// <summary>
        /// Set by Despawn and cleared by Initialize; while set, further Despawn and Delete calls do
        /// nothing.
        /// </summary>
        private bool _IsDeleting;
        private AudioSource _AudioSource;
        #endregion

        #region Properties
        public int ID { get; private set; }
        public bool Destroyed {
            get; private set;
        }
        #endregion

        #region Unity Implementation
        /// <summary>
        /// Start runs once per component, so a pooled building keeps its ID across reuses.
        /// </summary>
        void Start() {
            _Count++;
            ID = _Count;
            _IsActive = true;
        }
        /// <summary>
        /// Returns every part and pig to the pool before the base despawn; the guard makes a second
        /// call return at once.
        /// </summary>
        public override void Despawn() {
            if (_IsDeleting) return;
            _IsDeleting = true;
            for (int i = 0; i < _PartList.Count; i++) {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PartList[i].gameObject);
            }
            for (int i = 0; i < _PigList.Count; i++) {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(_PigList[i].gameObject);
            }
            _PartList.Clear();
            base.Despawn();
        }
        /// <summary>
        /// The distance is signed, so a building behind the camera also fades: dist 50 gives alpha
        /// 0.5 and dist -30 gives 0.3. Beyond 100 the parts keep their last alpha.
        /// </summary>
        private void Update() {
            float dist = base.transform.position.z - Camera.main.transform.position.z;
            if (dist <= _MaxDistTrans) {
                for (int i = 0; i < _PartList.Count; i++) {
                    _PartList[i].SetTransparent(dist, _MaxDistTrans);
                }
            }
        }
        /// <summary>
        /// Inspector-invoked rebuild with height 5..10; existing parts are removed with Destroy
        /// rather than returned to the pool.
        /// </summary>
        [ShowInInspector]
        public void Spawn() {
            int height = Random.Range(5, 11);

            if (_PartList == null) {
                _PartList = new List<BasePigBuildingPart>();
            } else {
                for (int i = 0; i < _PartList.Count; i++) {
                    Destroy(_PartList[i].gameObject);
                }
                _PartList.Clear();
            }
            PigBuildingPartType lastType = PigBuildingPartType.Floor;
            GameObject prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
            SpawnPart(prefab, 0);
            // Height 5 traces as: floor at level 0, middle parts at levels 1–3, roof at level 4.
            for (int i = 1; i < height - 1; i++) {
                if (lastType == PigBuildingPartType.Floor && Random.Range(0, 2) == 0) {
                    prefab = PilarPartPrefab[Random.Range(0, PilarPartPrefab.Count)];
                    lastType = PigBuildingPartType.Pilar;
                } else {
                    prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
                    lastType = PigBuildingPartType.Floor;
                }
                SpawnPart(prefab, i);
            }
            prefab = RoofPartPrefab[Random.Range(0, RoofPartPrefab.Count)];
            SpawnPart(prefab, height - 1);
        }


        #endregion

        #region Class Implementation
        /// <summary>
        /// Parents with worldPositionStays false so the local values below apply, and activation
        /// runs the part's OnEnable. Level 3 sits at y = 76.8; x and z take integers -5..4 and yaw
        /// 0..359. SetTransparent(1, 1) yields 1, which keeps the part opaque.
        /// </summary>
        private BasePigBuildingPart SpawnPart(GameObject prefab, int level) {
            
            var part = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Spawn(prefab).GetComponent<BasePigBuildingPart>();
            part.transform.SetParent(this.transform, false);
            part.gameObject.SetActive(true);
            var localPos = new Vector3(Random.Range(-5, 5), level * 25.6f, Random.Range(-5, 5));
            part.transform.localPosition = localPos;
            part.transform.localScale = Vector3.one;
            var rot = part.transform.eulerAngles;
            rot.y =  Random.Range(0, 360);
            part.transform.eulerAngles = rot;
                
            _PartList.Add(part);
            part.SetTransparent(1, 1);
            return part;
        }

        /// <summary>
        /// Clears the flags first because pooled buildings are reused.
        /// </summary>
        public override void Initialize(ISpawnPointParameters sParameters) {
            _IsActive = false;
            Destroyed = false;
            _IsDeleting = false;

            int height;
            var params1 = sParameters as TowerParameters;
            if (params1 != null) {
                // The +1 is needed because integer Random.Range excludes its maximum: MinHeight 3
                // and MaxHeight 10 give heights 3..8.
                height = Random.Range(
                    Mathf.Clamp(params1.MinHeight, 1, 8), 
                    Mathf.Clamp(params1.MaxHeight, 1, 8) + 1
                );
            } else {
                height = Random.Range(5, 8);
            }

            _PartList = new List<BasePigBuildingPart>();
            _PigList = new List<BuildingPig>();
            PigBuildingPartType lastType = PigBuildingPartType.Floor;
            GameObject prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
            SpawnPart(prefab, 0);
            for (int i = 1; i < height - 1; i++) {
                if (lastType == PigBuildingPartType.Floor && Random.Range(0, 2) == 0) {
                    prefab = PilarPartPrefab[Random.Range(0, PilarPartPrefab.Count)];
                    lastType = PigBuildingPartType.Pilar;
                } else {
                    prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
                    lastType = PigBuildingPartType.Floor;
                }
                SpawnPart(prefab, i);
            }
            prefab = RoofPartPrefab[Random.Range(0, RoofPartPrefab.Count)];
            SpawnPart(prefab, height -1);
            // An index into _PartList, where index 0 is the ground floor; a floor part at this
            // index gets a pig regardless of the roll, provided it has a spawn anchor and fewer
            // than three pigs exist.
            var pigQty = Random.Range(0, height);
            for (int i = 0; i < _PartList.Count; i++) {
                var part = _PartList[i];
                if (part is PigBuildingFloorPart && _PigList.Count < 3) {
                    PigBuildingFloorPart floor = part as PigBuildingFloorPart;
                    if (floor.PigSpawnPosition == null) continue;
                    //Colocar 40% de chance de ser capturado
                    if ((Random.Range(0, 10) <= 3) || (i == pigQty)) {
                        var pig = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Spawn(PigPrefab).GetComponent<BuildingPig>();
                        pig.transform.SetParent(floor.PigSpawnPosition, false);
                        pig.transform.localPosition = Vector3.zero;
                        // Faces the world origin, not the building's centre.
                        pig.transform.LookAt(Vector3.zero);
                        pig.Reset();
                        _PigList.Add(pig);
                    }
                }
            }
            _Initialized = true;

            // The base runs only after the parts and pigs are in place.
            base.Initialize(sParameters);

        }

        /// <summary>
        /// Uses plain Instantiate, with no pool, activation, scale reset, transparency or pigs; it
        /// replaces _PartList without removing earlier parts.
        /// </summary>
        public void DebugBuild(int height) {
            _PartList = new List<BasePigBuildingPart>();
            PigBuildingPartType lastType = PigBuildingPartType.Floor;
            GameObject prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
            DebugSpawnPart(prefab, 0);
            for (int i = 1; i < height - 1; i++) {
                if (lastType == PigBuildingPartType.Floor && Random.Range(0, 2) == 0) {
                    prefab = PilarPartPrefab[Random.Range(0, PilarPartPrefab.Count)];
                    lastType = PigBuildingPartType.Pilar;
                } else {
                    prefab = FloorPartPrefab[Random.Range(0, FloorPartPrefab.Count)];
                    lastType = PigBuildingPartType.Floor;
                }
                DebugSpawnPart(prefab, i);
            }
            prefab = RoofPartPrefab[Random.Range(0, RoofPartPrefab.Count)];
            DebugSpawnPart(prefab, height - 1);
        }
        private void DebugSpawnPart(GameObject prefab, int level) {
            var part = Instantiate(prefab).GetComponent<BasePigBuildingPart>();
            part.transform.SetParent(this.transform, false);
            var localPos = new Vector3(Random.Range(-5, 5), level * 25.6f, Random.Range(-5, 5));
            part.transform.localPosition = localPos;
            var rot = part.transform.eulerAngles;
            rot.y = Random.Range(0, 360);
            part.transform.eulerAngles = rot;
            _PartList.Add(part);
        }

        /// <summary>
        /// Moves the building onto the mask's layer and disables every part's collider, then starts
        /// the delayed delete.
        /// </summary>
        public void Activate() {
            // Uses the index of the lowest bit set in the mask as the layer.
            for (int layer = 0; layer < 32; layer++) {
                if (((ActivateLayer.value >> layer) & 1) != 0) {
                    gameObject.layer = layer;
                    break;
                }
            }
            for (int i = 0; i < _PartList.Count; i++)  {
                _PartList[i].Deactivate();
            }
            Delete();
        }

        #endregion

        #region IBreakable Implementation

        /// <summary>
        /// Runs once per Initialize: it plays a destruction sound, hides the parts and pushes each
        /// pig forward with a small random sideways component.
        /// </summary>
        public void Break(Vector3 pos, float force) {
            if (Destroyed) return;
            Destroyed = true;
            Play(DestructionSound);
            foreach (var part in _PartList) {
                part.gameObject.SetActive(false);
            }
            for (int i = 0; i < _PigList.Count; i++) {
                _PigList[i].Kick(new Vector3(Random.Range(-0.5f, 0.5f), 0.25f, 1f));
            }
        }
        /// <summary>
        /// Picks a random clip when several exist; index 0 is used for a single clip.
        /// </summary>
        protected void Play(List<AudioClip> aList) {
            if (aList == null || aList.Count == 0) return;
            if (aList.Count > 1) {
                Play(aList[Random.Range(0, aList.Count)]);
            } else {
                Play(aList[0]);
            }
        }
        
        /// <summary>
        /// Caches the AudioSource on first use; a clip already playing is never interrupted, so the
        /// new one is dropped.
        /// </summary>
        protected void Play(AudioClip aClip) {
            if (aClip == null) return;
            if (_AudioSource == null) {
                _AudioSource = GetComponent<AudioSource>();
            }
            if (_AudioSource.isPlaying) return;

            _AudioSource.clip = aClip;
            _AudioSource.Play();
        }

        /// <summary>
        /// Calls made during the two-second wait each start a coroutine; the _IsDeleting guard in
        /// Despawn lets only the first take effect.
        /// </summary>
        public void Delete() {
            if (_IsDeleting) return;
            StartCoroutine(DelayedDelete());
        }
        private IEnumerator DelayedDelete() {
            yield return new WaitForSeconds(2);
            Despawn();
        }
        #endregion
    }
}
