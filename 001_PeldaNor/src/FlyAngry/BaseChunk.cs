/*
 * Builds one stretch of track and fills it with spawned objects chosen from the spawn points under
 * SpawnRoot. Initialize swaps the caller's random state in for the duration of Spawn and then puts
 * the old state back. Spawn weights the points, drops some of the worst ones when easeTier is
 * positive, draws the rest by weight without replacement and rejects any whose bounds overlap an
 * earlier pick. FinalSpawn then creates the accepted objects a couple of frames apart and records
 * them so Despawn can remove them. Subclasses supply Width and ChunkType.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FlyAngry
{
    public abstract class BaseChunk : MonoBehaviour
    {
        public LengthType LengthType;

        public string PrefabName;
        /// <summary>
        /// Each LengthType step adds 250 units, so an enum value of 3 gives (3 + 1) * 250 = 1000.
        /// </summary>
        public int Length { get { return ((int)LengthType + 1) * 250; } }

        public float FlightHeight;

        public Transform SpawnRoot;

        public float TotalWidth;

        private Rect? _Rect;
        /// <summary>
        /// Computed on first read and cached, so later changes to LengthType or Width are not
        /// reflected.
        /// </summary>
        public Rect ChunkRect
        {
            get
            {
                if(!_Rect.HasValue)
                {
                    // Centred on x and running along the chunk from 0 to Length; for Width 250 and
                    // Length 500 that is x -125..125 by 0..500.
                    _Rect = new Rect(new Vector2(Width * -0.5f, 0), new Vector2(Width, Length));
                }

                return _Rect.Value;
            }
        }

        public Vector3 AnchorStart { get { return transform.position; } }

        /// <summary>
        /// Set by ChunkManager so GetChunkAtZ can walk back from the newest chunk.
        /// </summary>
        public BaseChunk PreviousChunk;

        public abstract int Width { get; }

        public abstract ChunkType ChunkType { get; }

        public SceneryType SceneryType { get; set; }

        List<ISpawnable> _SpawnedObjects;

        private MyRandom _Random;

        /// <summary>
        /// Holds the easeTier passed to the last Spawn call.
        /// </summary>
        public int difft;

        /// <summary>
        /// Must run before Despawn, because it creates the list that Despawn walks.
        /// </summary>
        public virtual void Initialize(ChunkManager manager, MyRandom random, Random.State rState, LevelSpawnParameters parameters, int easeTier)
        {
            gameObject.SetActive(true);
            _Random = random;
            // The shared generator's state is saved here and put back at the end, so draws made
            // while spawning come from rState and leave the caller's state as it was.
            var curState = _Random.State;
            _Random.State = rState;
            _SpawnedObjects = new List<ISpawnable>();
            Spawn(manager, parameters, easeTier);
            // A FlightHeight of zero or less falls back to 300.
            if (FlightHeight <= 0)
                FlightHeight = 300f;

            _Random.State = curState;
        }

        protected void Spawn(ChunkManager manager, LevelSpawnParameters parameters, int easeTier)
        {
            difft = easeTier;
            List<BaseSpawnPoint> spList = new List<BaseSpawnPoint>();
            // With no spawn root or no children, nothing is spawned and FinalSpawn is never
            // started.
            if (SpawnRoot == null || SpawnRoot.childCount == 0)
            {
                return;
            }
            int weightTotal = 0;
            List<BaseSpawnPoint> sList = new List<BaseSpawnPoint>();
            for (int i = 0; i < SpawnRoot.childCount; i++)
            {
                var sp = SpawnRoot.GetChild(i).GetComponent<BaseSpawnPoint>();
                if (sp == null)
                {
                    continue;
                }
                // A weight from the level's spawn parameters overrides the weight set on the point
                // itself.
                if (parameters.SpawnRequirmentsDictionary.ContainsKey(sp.SpawnType))
                {
                    sp.Weight = parameters.SpawnRequirmentsDictionary[sp.SpawnType].Weight;
                }
                // Points with weight zero or less are left out of both the list and the running
                // total.
                if (sp.Weight > 0)
                {
                    weightTotal += sp.Weight;
                    sList.Add(sp);
                }
            }
            // After sorting by GoodnessLevel in ascending order, up to easeTier points are dropped
            // from the front, but only while their GoodnessLevel is negative. For example, with
            // easeTier 2 and goodness values -1, 0.5, 2, only the -1 point is removed.
            if (easeTier > 0)
            {
                sList = sList.OrderBy(o => o.GoodnessLevel).ToList();

                int removedCounter = 0;
                for (int i = 0; i < easeTier && i < sList.Count; i++)
                {
                    if (sList[i].GoodnessLevel >= 0f)
                    {
                        break;
                    }
                    weightTotal -= sList[i].Weight;
                    removedCounter++;
                }
                if (removedCounter > 0)
                {
                    sList.RemoveRange(0, removedCounter);
                }
            }
            // The count is taken before the loop because each pass removes one entry, so every
            // remaining point is drawn exactly once in weighted random order.
            int listCount = sList.Count;
            for (int i = 0; i < listCount; i++)
            {
                var ind = GetRandomWeighted(sList, weightTotal);
                var sp = sList[ind];
                var s = sp.GetType().ToString();
                sList.RemoveAt(ind);
                weightTotal -= sp.Weight;

                SpawnRegistrationInfo regInfo = null;
                SpawnRequirements req = null;

                // Either lookup can leave its value null when the spawn type has no entry, and
                // CanSpawn receives that null.
                manager.SpawnRegistration.TryGetValue(sp.SpawnType, out regInfo);
                parameters.SpawnRequirmentsDictionary.TryGetValue(sp.SpawnType, out req);

                if (sp.CanSpawn(req, regInfo))
                {
                    s += " ch1 ";
                    // Points that honour bounds are skipped when they overlap any earlier accepted
                    // point that also honours bounds.
                    if (!sp.IgnoreBounds)
                    {
                        bool intersectFound = true;
                        for (int s1 = 0; s1 < spList.Count; s1++)
                        {
                            if (!spList[s1].IgnoreBounds)
                            {
                                if (spList[s1].SpawnBounds.Intersects(sp.SpawnBounds))
                                {
                                    intersectFound = false;
                                    break;
                                }
                            }
                        }
                        if (intersectFound == false)
                        {
                            continue;
                        }
                        s += " Spawned ";
                    }

                    // Registering updates the manager's last position and time for this spawn
                    // type, which later CanSpawn calls read through regInfo.
                    manager.RegisterSpawn(sp.SpawnType, sp.transform.position);
                    spList.Add(sp);
                }
            }
            // The actual spawning is spread over frames so that it does not all happen inside
            // Initialize.
            StartCoroutine(FinalSpawn(spList));
        }

        /// <summary>
        /// Waits two end-of-frame steps after each object. _SpawnedObjects only grows as this runs,
        /// so a Despawn call before it finishes sees only the objects created so far.
        /// </summary>
        private IEnumerator FinalSpawn(List<BaseSpawnPoint> spList)
        {
            for (int i = 0; i < spList.Count; i++)
            {
                _SpawnedObjects.Add(spList[i].Spawn(this));
                yield return new WaitForEndOfFrame();

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Objects flagged SelfDespawn are left to remove themselves and are only dropped from the
        /// list.
        /// </summary>
        public virtual void Despawn()
        {
            for (int i = 0; i < _SpawnedObjects.Count; i++)
            {
                if (_SpawnedObjects[i].SelfDespawn == false)
                {
                    _SpawnedObjects[i].Despawn();
                }
            }
            _SpawnedObjects.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// Walks the running sum of weights and returns the first index where the sum exceeds the
        /// draw. With weights 3, 5, 2 (total 10), a draw of 3 passes index 0 (sum 3) and stops at
        /// index 1 (sum 8). If no sum exceeds the draw, the loop ends and the method returns
        /// sList.Count.
        /// </summary>
        protected int GetRandomWeighted(List<BaseSpawnPoint> sList, int weightTotal)
        {
            int w = 0;
            int weight = 0;
            int r = _Random.Range(0, weightTotal);
            for (w = 0; w < sList.Count; w++)
            {
                weight += sList[w].Weight;
                if (weight > r)
                {
                    break;
                }
            }
            return w;
        }

        /// <summary>
        /// Moves the prefab's bounds so their centre is offset by the spawn point, keeps their
        /// size, and asks the spawned object whether it overlaps that box.
        /// </summary>
        protected virtual bool Intersects(ISpawnable spawnedObject, Spawnable prefab, Vector3 spawnpoint)
        {
            Bounds spawnBounds = new Bounds(prefab.Bounds.center + spawnpoint, prefab.Bounds.size);

            return spawnedObject.Intersect(spawnBounds);
        }
    }
}
