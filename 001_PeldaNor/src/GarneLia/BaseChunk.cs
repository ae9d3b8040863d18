/*
 * Abstract base for a road segment that fills itself with actors from its child spawn points.
 * Initialize activates the object and points the shared MyRandom at the given state only for the
 * duration of Spawn. It then restores the previous state and numbers the four paths. Spawn picks
 * spawn points by weight without replacement, filters them through CanSpawn and bounds overlap,
 * and registers each accepted one with the ChunkManager. The FinalSpawn coroutine then creates the
 * actors over several frames into _SpawnedObjects, which Despawn hands to the Recycler before
 * destroying the chunk.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FlyAngry;
using Random = System.Random;

namespace GarneLia
{
    public abstract class BaseChunk : MonoBehaviour
    {
        public LengthType LengthType;

        public abstract int Width { get; }
        /// <summary>
        /// Length grows in steps of 250 with the enum's underlying value: value 0 gives 250, value
        /// 2 gives 750.
        /// </summary>
        public int Length
        {
            get { return ((int) LengthType + 1) * 250; }
        }

        public string PrefabName;

        public Transform SpawnRoot;
        public float TotalWidth;
        public BaseChunk PreviousChunk;

        public abstract ChunkType ChunkType { get; }
        public SceneryType SceneryType { get; set; }

        private Rect? _Rect;

        /// <summary>
        /// Built on first read and cached, centred on x and starting at y 0: Width 250 with Length
        /// 500 spans x -125..125 and y 0..500. Later changes to LengthType are not picked up.
        /// </summary>
        public Rect ChunkRect
        {
            get
            {
                if (!_Rect.HasValue)
                {
                    _Rect = new Rect(new Vector2(Width * -0.5f, 0), new Vector2(Width, Length));
                }

                return _Rect.Value;
            }
        }

        public Vector3 AnchorStart
        {
            get{return transform.position;}
        }
        
        public ChunkPaths Paths;

        private List<ISpawnable> _SpawnedObjects;

        private MyRandom _Random;
        
        public virtual void Initialize(ChunkManager manager, MyRandom random, UnityEngine.Random.State rState, LevelSpawnParameters parameters, int easeTier)
        {
            gameObject.SetActive(true);
            _Random = random;
            
            // Saving and restoring the state means the passed-in state drives only this chunk's
            // draws, and the generator is left as it was for later users.
            var currentState = _Random.State;
            _Random.State = rState;
            
            _SpawnedObjects = new List<ISpawnable>();            
            Spawn(manager, parameters, easeTier);
            
            _Random.State = currentState;
            InitializePaths();            
        }

        private void InitializePaths()
        {
            Paths.OuterLeftPath.Index = 0;
            Paths.InnerLeftPath.Index = 1;
            Paths.InnerRightPath.Index = 2;
            Paths.OuterRightPath.Index = 3;
        }

        public int difft;
        
        protected void Spawn(ChunkManager manager, LevelSpawnParameters parameters, int easeTier)
        {
            difft = easeTier;
            var spawnList = new List<BaseSpawnPoint>();
            // With no spawn root or no children nothing is registered and FinalSpawn never starts,
            // so _SpawnedObjects stays empty for Despawn.
            if (SpawnRoot == null || SpawnRoot.childCount == 0) return;

            var totalWeight = 0;
            int nSpawns;

            var possibleSpawns = new List<BaseSpawnPoint>();
            
            for (var j = 0; j < SpawnRoot.childCount; j++)
            {
                var sp = SpawnRoot.GetChild(j).GetComponent<BaseSpawnPoint>();

                if (sp == null) continue;
                
                // Level parameters overwrite the weight on the spawn point component itself;
                // points whose weight ends up zero or less are never candidates.
                if (parameters.SpawnRequirementsDictionary.ContainsKey(sp.ActorType))
                {
                    sp.Weight = parameters.SpawnRequirementsDictionary[sp.ActorType].Weight;
                }

                if (sp.Weight > 0)
                {
                    totalWeight += sp.Weight;
                    possibleSpawns.Add(sp);
                }
            }

            // Sorts candidates by ascending GoodnessLevel and drops up to easeTier of the lowest,
            // stopping at the first non-negative one: goodness [-2, -1, 0, 3] with easeTier 3
            // removes two, and their weights leave the total.
            if (easeTier > 0)
            {
                possibleSpawns = possibleSpawns.OrderBy(o => o.GoodnessLevel).ToList();
                //Вытаскиваем наименее привлекательные объекы
                int nToRemove = 0;
                for (var i = 0; i < easeTier && i < possibleSpawns.Count; i++)
                {
                    if (possibleSpawns[i].GoodnessLevel >= 0) break;

                    totalWeight -= possibleSpawns[i].Weight;
                    nToRemove++;
                }

                if (nToRemove > 0)
                {
                    possibleSpawns.RemoveRange(0, nToRemove);
                }
            }

            nSpawns = possibleSpawns.Count;

            // Each draw removes its pick and subtracts its weight, so the next draw covers exactly
            // the remaining candidates.
            for (var i = 0; i < nSpawns; i++)
            {
                var randWeighted = GetRandomWeighted(possibleSpawns, totalWeight);
                var spawnPoint = possibleSpawns[randWeighted];

                var p = spawnPoint.GetType().ToString();
                
                possibleSpawns.RemoveAt(randWeighted);
                    totalWeight -= spawnPoint.Weight;

                SpawnRegistrationInfo reg = null;
                SpawnRequirements req = null;
                
                // Missing entries leave reg or req null, and CanSpawn receives them that way.
                manager.SpawnRegistration.TryGetValue(spawnPoint.ActorType, out reg);
                parameters.SpawnRequirementsDictionary.TryGetValue(spawnPoint.ActorType, out req);
                
                var spCheck = spawnPoint.CanSpawn(req, reg);

                if (spCheck)
                {
                    p += " ch1 ";
                    if (!spawnPoint.IgnoreBounds)
                    {
                        bool s = true;
                        //Extra check (inefficient)
                        for (var j = 0; j < spawnList.Count; j++)
                        {
                            // Rejects the point if it overlaps any point already accepted in this
                            // chunk, unless either one ignores bounds.
                            if (!spawnList[j].IgnoreBounds && spawnList[j].SpawnBounds.Intersects(spawnPoint.SpawnBounds))
                            {
                                s = false;
                                break;
                            }
                        }

                        if (!s) continue;
                        
                        p += " Spawned ";
                    }
                    
                    // Registration happens at selection time; the actor itself is only created
                    // later in FinalSpawn.
                    manager.RegisterSpawn(spawnPoint.ActorType, spawnPoint.transform.position);
                    spawnList.Add(spawnPoint);
                }
            }

            StartCoroutine(FinalSpawn(spawnList));
        }

        /// <summary>
        /// Spawns accepted points in list order with two end-of-frame waits between them; being a
        /// coroutine on this component, it stops if the chunk is destroyed first.
        /// </summary>
        private IEnumerator FinalSpawn(List<BaseSpawnPoint> spList)
        {
            var s = spList.Count;

            for (var j = 0; j < s; j++)
            {
                _SpawnedObjects.Add(spList[j].Spawn(this));
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        public virtual void Despawn()
        {
            // Objects flagged SelfDespawn are left to remove themselves.
            for (var i = 0; i < _SpawnedObjects.Count; i++)
            {
                if (!_SpawnedObjects[i].SelfDespawn)
                {
                    Recycler.Instance.Recycle(_SpawnedObjects[i]);
                }
            }
            
            _SpawnedObjects.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns the first index whose running weight sum exceeds the draw: weights [5, 3, 2]
        /// with a draw of 6 give sums 5 then 8, so index 1.
        /// </summary>
        protected int GetRandomWeighted(List<BaseSpawnPoint> sList, int weightTotal)
        {
            int r = 0;
            int rnd = 0;

            var rn = _Random.Range(0, weightTotal);

            for (r = 0; r < sList.Count; r++)
            {
                rnd += sList[r].Weight;
                if (rnd > rn)
                {
                    break;
                }
            }

            return r;
        }

        /// <summary>
        /// Moves the prefab's bounds to the spawn point by offsetting the centre, keeps the size,
        /// and asks the spawned object whether it intersects that box.
        /// </summary>
        protected virtual bool Intersects(IGameActor spawnedObject, GameActor prefab, Vector3 spawnpoint)
        {
            var bounds = new Bounds(prefab.Bounds.center + spawnpoint, prefab.Bounds.size);
            return spawnedObject.Intersect(bounds);
        }
    }
}
