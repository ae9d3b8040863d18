/*
 * Lays chunk prefabs end to end along z to build the track ahead of the vehicle, and rebuilds the
 * same track after a checkpoint reload. Start chooses between a fixed chunk sequence from the
 * level parameters and random generation with evenly spaced checkpoints and a pool of challenge
 * chunks, seeds a MyRandom from the level, and starts BuildLevelStart. Update moves on to the next
 * chunk once the vehicle passes the current one, and adds a chunk whenever the track ends less
 * than ViewMinLength ahead. Each new chunk's prefab, random state and z go into _ChunkHistory,
 * which ResetToCheckpoint replays and ActivateCheckpoint trims. Store events arrive through
 * Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using FlyAngry;
using UnityEngine;

namespace GarneLia
{
    public class ChunkManager : FluxBaseRenderer
    {
        public ChunkList ChunkList;
        /// <summary>
        /// How far past the vehicle the built track must reach. BuildLevelStart also uses it as the
        /// initial build length.
        /// </summary>
        public int ViewMinLength = 1500;
        public BaseChunk CurrentChunk
        {
            get { return _CurrentChunk; }
        }
        public BaseChunk NextChunk { get; private set; }

        /// <summary>
        /// Assigned in Start, so it is null before the first Start runs.
        /// </summary>
        public static ChunkManager Instance { get; private set; }

        private Transform _VehicleTransform;
        /// <summary>
        /// Chunks ahead of _CurrentChunk, in track order. The current chunk itself is not in the
        /// queue.
        /// </summary>
        private Queue<BaseChunk> _ActiveChunks;
        /// <summary>
        /// The chunk the vehicle has just left. It is despawned only at the next switch, so one
        /// passed chunk stays behind the vehicle.
        /// </summary>
        private BaseChunk _InactiveChunk;
        /// <summary>
        /// Everything needed to rebuild one chunk identically: its prefab, the random state its
        /// Initialize started from, and its z.
        /// </summary>
        private class ChunkRandomState
        {
            public GameObject ChunkPrefab;
            public UnityEngine.Random.State State;
            public int ZPos;

            public ChunkRandomState(GameObject chunkPrefab, UnityEngine.Random.State state, int zPos)
            {
                ChunkPrefab = chunkPrefab;
                State = state;
                ZPos = zPos;
            }
        }

        private List<ChunkRandomState> _ChunkHistory;
        /// <summary>
        /// The next history entry to build. When it equals the history count, Update generates new
        /// chunks; when it is lower, Update replays recorded entries.
        /// </summary>
        private int _HistoryIndex;

        /// <summary>
        /// _LastChunk is the furthest chunk built. Each chunk's PreviousChunk links back from it,
        /// and GetChunkAtZ walks that chain.
        /// </summary>
        private BaseChunk _CurrentChunk, _LastChunk;
        private CRGameStore _Store;
        private struct CheckpointState
        {
            public float Pos;
            public bool Activated;

            public CheckpointState(float pos)
            {
                Pos = pos;
                Activated = false;
            }
        }

        private List<CheckpointState> _CheckpointList;
        /// <summary>
        /// Index into _CheckpointList of the next checkpoint still to be placed.
        /// </summary>
        private int _CurrentCP;
        /// <summary>
        /// Set once the End chunk or the last sequence entry has been chosen. After that Update
        /// generates no more chunks.
        /// </summary>
        private bool _HasReachedEnd;
        private bool _Uregistered;
        private MyRandom _Random;

        /// <summary>
        /// The z where the latest challenge chunk was placed, used to keep challenges
        /// ChallengeRestrictionDistance apart.
        /// </summary>
        private float _LastChallenge;
        private List<ChallengeChunk> _CurChallengeChunkList;
        /// <summary>
        /// _ChallengeChunkList is the full eligible pool. _CurChallengeChunkList is drawn from
        /// without repeats and refilled from it when empty.
        /// </summary>
        private List<ChallengeChunk> _ChallengeChunkList;

        private bool _IsSequence;
        private int _SequenceIndex;
        /// <summary>
        /// The prefab last returned by GetRandomChunk(type, maxSize), so the same non-pathway
        /// prefab is not picked twice in a row.
        /// </summary>
        private GameObject _LastRandomChunk;

        /// <summary>
        /// One pathway prefab pool per length, drawn without replacement and refilled from
        /// ChunkList when a pool empties.
        /// </summary>
        private LengthTypeDictionary _LocalChunkList;
        /// <summary>
        /// Holds the latest position and time per actor type, written by RegisterSpawn. It is
        /// cleared on a checkpoint reset.
        /// </summary>
        public Dictionary<ActorType, SpawnRegistrationInfo> SpawnRegistration { get; private set; }

        private void Start()
        {
            Instance = this;
            _Store = FluxBaseMonoBehaviourStore<CRGameStore>.Instance;
            _Store.RegisterObserver(this);
            _ChunkHistory = new List<ChunkRandomState>();
            InitLocalPathwayList();
            SpawnRegistration = new Dictionary<ActorType, SpawnRegistrationInfo>();

            if (ChunkList == null)
            {
                ChunkList = _Store.LevelParameters.ChunkList;
            }
            if (_Store.LevelParameters.ChunkSequence != null && _Store.LevelParameters.ChunkSequence.Count > 0)
            {
                _IsSequence = true;
            }
            _SequenceIndex = 0;
            if (_IsSequence)
            {
                _Store.LevelParameters.LevelLength = 0;
                // In sequence mode the level length is the sum of every entry except the last,
                // which is where the final chunk begins. For example, lengths 500, 1000 and 250
                // give a LevelLength of 1500.
                for (int i = 0; i < (_Store.LevelParameters.ChunkSequence.Count - 1); i++)
                {
                    _Store.LevelParameters.LevelLength += _Store.LevelParameters.ChunkSequence[i].Length;
                }
            }
            else
            {
                if (_Store.LevelParameters.CheckPointCount > 0)
                {
                    _CurrentCP = 0;
                    _CheckpointList = new List<CheckpointState>();
                    // The level is split into CheckPointCount + 1 equal sections, and a checkpoint
                    // goes at each inner boundary. For example, length 10000 with 2 checkpoints
                    // gives 3333.3 and 6666.7, which snap to 3250 and 6750. Sections shorter than
                    // 2000 leave the list empty, so no checkpoint is placed.
                    var sectionLength =
                        (float) _Store.LevelParameters.LevelLength/
                        (float) (_Store.LevelParameters.CheckPointCount + 1);
                    if (sectionLength >= 2000)
                    {
                        float curLength = 0;
                        for (int i = 0; i < _Store.LevelParameters.CheckPointCount; i++)
                        {
                            curLength += sectionLength;
                            // Positions snap to the 250 length unit so pathway chunks can close the gap exactly.
                            _CheckpointList.Add(new CheckpointState(Mathf.Round(curLength / 250f) * 250f));
                        }
                    }
                }
                _LastChallenge = 0;
                _CurChallengeChunkList = new List<ChallengeChunk>();
                _ChallengeChunkList = new List<ChallengeChunk>();
                // Only Quadruple-length challenge prefabs qualify, and only those with a
                // ChallengeChunk whose ChallengeType has a spawn requirement of positive weight.
                if (ChunkList.TypeDictionary.ContainsKey(ChunkType.Challenge))
                {
                    var prefabList = ChunkList.TypeDictionary[ChunkType.Challenge].LengthDictionary[LengthType.Quadruple].PrefabList;
                    if (prefabList.Count == 0)
                    {
                        Debug.LogError("There are empty entries in the Challenges ChunkList. FIX IT!");
                    }
                    for (int i = 0; i < prefabList.Count; i++)
                    {
                        var ch = prefabList[i].GetComponent<ChallengeChunk>();
                        if (ch != null && _Store.LevelParameters.SpawnParameters.SpawnRequirementsDictionary.ContainsKey(ch.ChallengeType) && _Store.LevelParameters.SpawnParameters.SpawnRequirementsDictionary[ch.ChallengeType].Weight > 0)
                        {
                            _ChallengeChunkList.Add(ch);
                        }
                    }
                    _CurChallengeChunkList = new List<ChallengeChunk>(_ChallengeChunkList);
                }
            }
            // The seed comes from the level, offset by a fixed constant, so every run of the same
            // level draws the same chunks.
            if (_Store.LevelParameters.OverrideSeed)
            {
                _Random = new MyRandom(_Store.LevelParameters.RNGSeed + 1337000);
            }
            else
            {
                _Random = new MyRandom(_Store.LevelParameters.LevelID + 1337000);
            }
            StartCoroutine(BuildLevelStart());
        }

        private void Update()
        {
            // No chunks are advanced or added while results are shown.
            if (_Store.State == GameState.Result)
            {
                return;
            }
            // _VehicleTransform is null until CRGameStartedEvent arrives, and is cleared again
            // during ResetToCheckpoint, which pauses this loop.
            if (_VehicleTransform != null && _CurrentChunk != null)
            {
                // The vehicle has passed the end of the current chunk. If the queue is empty the
                // switch waits, and NextChunk keeps its old value when no chunk remains after the
                // new current one.
                if (_CurrentChunk.transform.position.z + _CurrentChunk.Length < _VehicleTransform.position.z && _ActiveChunks.Count > 0)
                {
                    if (_InactiveChunk != null)
                    {
                        _InactiveChunk.Despawn();
                    }
                    _InactiveChunk = _CurrentChunk;
                    _CurrentChunk = _ActiveChunks.Dequeue();
                    if (_ActiveChunks.Count > 0)
                    {
                        NextChunk = _ActiveChunks.Peek();
                    }

                    FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CurrentChunkChangedEvent());
                }

                // The end of the furthest chunk, which is also where the next chunk starts.
                float newChunkPos = _LastChunk.transform.position.z + _LastChunk.Length;

                // At most one chunk is added per frame. For example, if the track ends at 3000 and
                // the vehicle is at 1600, 1400 is less than 1500, so a chunk is added.
                if ((newChunkPos - _VehicleTransform.position.z) < ViewMinLength)
                {
                    if (_HistoryIndex == _ChunkHistory.Count && !_HasReachedEnd)
                    {
                        GameObject chunkPrefab;
                        if (_IsSequence)
                        {
                            chunkPrefab = GetNextInSequence();
                        }
                        else
                        {
                            chunkPrefab = GetRandomChunkType(newChunkPos);
                        }
                        if (chunkPrefab == null)
                        {
                            Debug.LogError("Chunk listing has a null prefab!!!");
                            return;
                        }
                        var newAsGo = Instantiate(chunkPrefab, transform);

                        var newChunk = newAsGo.GetComponent<BaseChunk>();
                        newChunk.transform.localPosition = new Vector3(0, 0, newChunkPos);
                        newChunk.PrefabName = chunkPrefab.name;
                        newChunk.gameObject.name = "chunk " + _HistoryIndex;
                        newChunk.PreviousChunk = _LastChunk;
                        _LastChunk = newChunk;
                        _ActiveChunks.Enqueue(newChunk);
                        // The state is captured before Initialize consumes random numbers, so
                        // replaying it later reproduces the same chunk contents.
                        var rState = _Random.State;
                        newChunk.Initialize(this, _Random, rState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
                        _ChunkHistory.Add(new ChunkRandomState(chunkPrefab, rState, (int) newChunkPos));
                        _HistoryIndex++;
                    }
                    else if (_ChunkHistory.Count > _HistoryIndex)
                    {
                        //repeat from the beginning
                        var cInfo = _ChunkHistory[_HistoryIndex];
                        // This replays a recorded entry instead of drawing a new prefab, so the
                        // track beyond a checkpoint matches the first run. Its position comes from
                        // the previous chunk's end, not from the stored ZPos.
                        var newAsGo = Instantiate(cInfo.ChunkPrefab, transform);

                        var newChunk = newAsGo.GetComponent<BaseChunk>();
                        newChunk.transform.localPosition = new Vector3(0, 0, newChunkPos);
                        newChunk.PreviousChunk = _LastChunk;
                        _LastChunk = newChunk;                        
                        _ActiveChunks.Enqueue(newChunk);
                        newChunk.Initialize(this, _Random, cInfo.State, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
                        _HistoryIndex++;
                    }
                }
            }
        }

        private GameObject GetRandomChunkType(float zNextPos)
        {
            var fullLength = _Store.LevelParameters.LevelLength;
            // A challenge needs an eligible prefab left in the pool, and more than
            // ChallengeRestrictionDistance since the previous challenge.
            bool allowChallenge = _CurChallengeChunkList.Count > 0 && (zNextPos - _LastChallenge > _Store.LevelParameters.ChallengeRestrictionDistance);
            // A LevelLength of 0 means no end, and then every chunk is a pathway.
            if (fullLength > 0)
            {
                const int maxSizeToDo = 1000;
                var distanceToEnd = (int) (_Store.LevelParameters.LevelLength - zNextPos);
                // Chunk lengths are multiples of 250, so with a LevelLength on that grid the
                // remaining distance reaches exactly 0. For example, at LevelLength 10000 a chunk
                // at 9250 is a pathway of at most 750, and the chunk at 10000 is the End chunk.
                if (distanceToEnd == 0)
                {
                    _HasReachedEnd = true;
                    return GetRandomChunk(ChunkType.End);
                }
                if (distanceToEnd <= maxSizeToDo)
                {
                    return GetRandomChunk(ChunkType.Pathway, distanceToEnd);
                }
                if (_Store.LevelParameters.CheckPointCount > 0 && _CurrentCP < _CheckpointList.Count)
                {
                    // Checks run in order. At exactly the checkpoint z a Checkpoint chunk is
                    // placed and the index moves on. More than 1000 away, a challenge may be
                    // placed. Less than 1000 away, a pathway that fits the gap is placed. At
                    // exactly 1000 without a challenge, the code falls through.
                    var distanceToCP = (int) (_CheckpointList[_CurrentCP].Pos - zNextPos);
                    if (distanceToCP == 0)
                    {
                        _CurrentCP++;                        
                        return GetRandomChunk(ChunkType.Checkpoint);
                    }
                    if (allowChallenge && distanceToCP > maxSizeToDo)
                    {
                        _LastChallenge = zNextPos;
                        return GetRandomChallengeChunk();
                    }
                    if (distanceToCP < maxSizeToDo)
                    {
                        return GetRandomChunk(ChunkType.Pathway, distanceToCP);
                    }
                }
                // A checkpoint chunk is always followed by a pathway, never a challenge.
                if (_LastChunk.ChunkType == ChunkType.Checkpoint)
                {
                    return GetRandomChunk(ChunkType.Pathway);
                }
                if (allowChallenge)
                {
                    _LastChallenge = zNextPos;
                    return GetRandomChallengeChunk();
                }
            }
            return GetRandomChunk(ChunkType.Pathway);
        }

        /// <summary>
        /// Walks back from the furthest chunk through PreviousChunk and returns the first chunk
        /// whose world z starts before z. It returns null when the chain ends first.
        /// </summary>
        public BaseChunk GetChunkAtZ(float z)
        {
            BaseChunk curChunk = _LastChunk;
            while (curChunk != null)
            {
                if (curChunk.transform.position.z < z)
                {
                    return curChunk;
                }
                curChunk = curChunk.PreviousChunk;
            }
            return null;
        }

        private GameObject GetRandomChallengeChunk()
        {
            // Draws without repeats until every eligible challenge has been used, then refills the
            // pool. For example, a pool of 3 gives each challenge once before any repeats.
            int rIndex = _Random.Range(0, _CurChallengeChunkList.Count);
            var go = _CurChallengeChunkList[rIndex].gameObject;
            _CurChallengeChunkList.RemoveAt(rIndex);
            if (_CurChallengeChunkList.Count == 0)
            {
                _CurChallengeChunkList = new List<ChallengeChunk>(_ChallengeChunkList);
            }
            Debug.LogError("GetRandomChallengeChunk: " + go.name);
            return go;
        }

        private GameObject GetRandomChunk(ChunkType cType)
        {
            // A length class is picked uniformly first, then a prefab within it. So a length with
            // one prefab is as likely as a length with ten.
            var lList = ChunkList.TypeDictionary[cType].LengthDictionary.Keys.ToList();
            var length = lList[_Random.Range(0, lList.Count)];
            var chunkList = ChunkList.TypeDictionary[cType].LengthDictionary[length].PrefabList;
            if (chunkList.Count == 0)
            {
                Debug.LogError("There are empty entries in the ChunkList. FIX IT!");
            }
            return chunkList[_Random.Range(0, chunkList.Count)];
        }

        private GameObject GetRandomChunk(ChunkType cType, float maxSize)
        {
            List<LengthType> lList = new List<LengthType>();
            foreach (var kvp in ChunkList.TypeDictionary[cType].LengthDictionary)
            {
                // A length key with enum value n counts as (n + 1) × 250 units. Only keys no
                // longer than maxSize are kept, so a maxSize of 600 allows values 0 and 1 (250 and
                // 500).
                if (((int)kvp.Key + 1) * 250 <= maxSize)
                {
                    lList.Add(kvp.Key);
                }
            }
            if (lList.Count == 0)
            {
                Debug.LogError("Chunk length list is empty: " + cType + " max: " + maxSize);
                if (ChunkList.TypeDictionary.ContainsKey(cType))
                {
                    Debug.LogError(" length dict: " + ChunkList.TypeDictionary[cType].LengthDictionary.Count);
                }
            }
            var length = lList[_Random.Range(0, lList.Count)];
            // Pathways come from the per-length pools without replacement. Other types only avoid
            // repeating the previous pick, and only when more than one prefab exists.
            if (cType == ChunkType.Pathway)
            {
                return GetRandomPathway(length);
            }
            var chunkList = ChunkList.TypeDictionary[cType].LengthDictionary[length].PrefabList;
            if (chunkList.Count == 0)
            {
                throw new Exception("There are empty entries in the ChunkList. FIX IT!");
            }
            GameObject go;
            if (chunkList.Count > 1)
            {
                do
                {
                    go = chunkList[_Random.Range(0, chunkList.Count)];
                } while (go == _LastRandomChunk);
            }
            else
            {
                go = chunkList[0];
            }
            _LastRandomChunk = go;
            return go;
        }

        private GameObject GetRandomPathway(LengthType lType)
        {
            var pathwayList = _LocalChunkList[lType].PrefabList;
            if (pathwayList.Count == 0)
            {
                // The refresh clears and refills the same list object, so pathwayList still refers
                // to the refilled pool.
                RefreshLocalPathwayList(lType);
            }
            var index = _Random.Range(0, pathwayList.Count);
            var go = pathwayList[index];
            // Removing the prefab after it is picked means no pathway prefab repeats until its
            // length pool has been used up.
            pathwayList.RemoveAt(index);
            return go;
        }

        private void InitLocalPathwayList()
        {
            if (_LocalChunkList == null)
            {
                _LocalChunkList = new LengthTypeDictionary();
                // Each LengthType value gets an entry. Lengths with no pathway prefabs stay empty.
                foreach (var lType in Enum.GetValues(typeof(LengthType)).Cast<LengthType>())
                {
                    _LocalChunkList.Add(lType, new LengthTypeList {PrefabList = new List<GameObject>() });
                    RefreshLocalPathwayList(lType);
                }
            }
        }

        private void RefreshLocalPathwayList(LengthType lType)
        {
            _LocalChunkList[lType].PrefabList.Clear();
            if (!ChunkList.TypeDictionary[ChunkType.Pathway].LengthDictionary.ContainsKey(lType))
            {
                return;
            }
            foreach (var go in ChunkList.TypeDictionary[ChunkType.Pathway].LengthDictionary[lType].PrefabList)
            {
                _LocalChunkList[lType].PrefabList.Add(go);
            }
        }

        private GameObject GetNextInSequence()
        {
            var cData = _Store.LevelParameters.ChunkSequence[_SequenceIndex];
            _SequenceIndex++;
            // Handing out the last entry marks the end, which stops both BuildLevelStart and
            // Update from generating.
            if (_SequenceIndex == _Store.LevelParameters.ChunkSequence.Count)
            {
                _HasReachedEnd = true;
            }
            return cData.gameObject;
        }

        private IEnumerator BuildLevelStart()
        {
            int totalLength = 0;
            // The start chunk is history entry 0, so the pathways built after it begin at index 1.
            _HistoryIndex = 1;
            _ActiveChunks = new Queue<BaseChunk>();
            GameObject chunkPrefab;
            if (_IsSequence)
            {
                chunkPrefab = GetNextInSequence();
            }
            else
            {
                // The start chunk becomes _CurrentChunk directly and is not queued. Only start
                // prefabs up to 1000 long are allowed.
                chunkPrefab = GetRandomChunk(ChunkType.Start, 1000);
            }
            BaseChunk newChunk = Instantiate(chunkPrefab, transform).GetComponent<StartChunk>();
            newChunk.transform.position = Vector3.zero;
            var rState = _Random.State;
            newChunk.Initialize(this, _Random, rState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
            _ChunkHistory.Add(new ChunkRandomState(chunkPrefab, rState, 0));
            totalLength = newChunk.Length;
            _CurrentChunk = newChunk;
            NextChunk = null;
            while (totalLength < ViewMinLength && !_HasReachedEnd)
            {
                if (_IsSequence)
                {
                    chunkPrefab = GetNextInSequence();
                }
                else
                {
                    // Each pathway must fit the rest of ViewMinLength, so the opening track ends
                    // exactly at that length when suitable lengths exist.
                    chunkPrefab = GetRandomChunk(ChunkType.Pathway, ViewMinLength - totalLength);
                }
                var asGo = Instantiate(chunkPrefab, transform);
                newChunk = asGo.GetComponent<BaseChunk>();
                newChunk.transform.localPosition = new Vector3(0, 0, totalLength);
                if (NextChunk == null)
                {
                    NextChunk = newChunk;
                }
                newChunk.PreviousChunk = _LastChunk;
                _LastChunk = newChunk;
                _ActiveChunks.Enqueue(newChunk);
                rState = _Random.State;
                newChunk.Initialize(this, _Random, rState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
                _ChunkHistory.Add(new ChunkRandomState(chunkPrefab, rState, totalLength));
                newChunk.PrefabName = chunkPrefab.name;
                newChunk.gameObject.name = "chunk " + _HistoryIndex;
                totalLength += newChunk.Length;
                _HistoryIndex++;
                // Builds one chunk per frame and dispatches CRMapInitialized once the loop
                // finishes.
                yield return new WaitForEndOfFrame();
            }

            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRMapInitialized());
        }
        
        private IEnumerator ResetToCheckpoint()
        {
            // Clearing the vehicle stops Update until CRGameStartedEvent supplies the vehicle
            // again.
            _VehicleTransform = null;
            SpawnRegistration.Clear();
            while (_ActiveChunks.Count > 0)
            {
                var chunk = _ActiveChunks.Dequeue();
                chunk.Despawn();
            }
            if (_CurrentChunk != null)
            {
                _CurrentChunk.Despawn();
            }

            // Rebuilds from history entry 0, which ActivateCheckpoint has made the chunk holding
            // the checkpoint. Each chunk goes at its recorded ZPos with its recorded random state.
            _HistoryIndex = 0;
            int totalLength = 0;
            NextChunk = null;
            while (totalLength < ViewMinLength && _HistoryIndex < _ChunkHistory.Count)
            {
                var cInfo = _ChunkHistory[_HistoryIndex];
                var chunkPrefab = cInfo.ChunkPrefab;
                
                var asGo = Instantiate(chunkPrefab, transform);
                var chunk = asGo.GetComponent<BaseChunk>();
                chunk.transform.localPosition = new Vector3(0, 0, cInfo.ZPos);
                chunk.PrefabName = chunkPrefab.name;
                chunk.gameObject.name = "chunk " + _HistoryIndex;
                // Entry 0 becomes the current chunk and is not queued. Every later entry is linked
                // to it and queued.
                if (_HistoryIndex == 0)
                {
                    _CurrentChunk = chunk;
                    _LastChunk = chunk;
                }
                else
                {
                    if (NextChunk == null)
                    {
                        NextChunk = chunk;
                    }
                    chunk.PreviousChunk = _LastChunk;
                    _LastChunk = chunk;
                    _ActiveChunks.Enqueue(chunk);
                }
                chunk.Initialize(this, _Random, cInfo.State, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
                totalLength += chunk.Length;
                _HistoryIndex++;
                yield return new WaitForEndOfFrame();
            }
            // When every recorded chunk was rebuilt the index equals the history count, so Update
            // generates new chunks next.

            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new MapLoaded());
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is CRGameStartedEvent)
            {
                _VehicleTransform = _Store.CurrentVehicle.transform;
                return;
            }
            // LoadMapEvent is matched but does nothing.
            if (refreshEvent is LoadMapEvent)
            {                
            }
            else if (refreshEvent is LoadCheckPointEvent)
            {                
                StartCoroutine(ResetToCheckpoint());
            }
            else if (refreshEvent is CheckpointActivatedEvent)
            {                
                ActivateCheckpoint();               
            }
            else if (refreshEvent is ShowResultEvent)
            {
                gameObject.SetActive(false);                
            }
        }

        /// <summary>
        /// Finds the first entry starting beyond the checkpoint z, steps back one to the entry that
        /// contains it, and drops everything before that. For example, ZPos 0, 500, 1000, 1500 with
        /// a checkpoint at 1200 gives i = 2. Two entries are removed, and a _HistoryIndex of 4
        /// becomes 2.
        /// </summary>
        private void ActivateCheckpoint()
        {
            int i = 0;
            for (; i < _ChunkHistory.Count; i++)
            {
                if (_ChunkHistory[i].ZPos > _Store.CurrentCheckpoint.z)
                {
                    break;
                }
            }
            i--;
            _HistoryIndex -= i;
            _ChunkHistory.RemoveRange(0, i);
        }

        /// <summary>
        /// Keeps only the latest position and time for each actor type, updating the existing entry
        /// in place.
        /// </summary>
        public void RegisterSpawn(ActorType sType, Vector3 position)
        {
            if (SpawnRegistration.ContainsKey(sType))
            {
                SpawnRegistration[sType].SpawnPosition = position;
                SpawnRegistration[sType].SpawnTime = Time.time;
            }
            else
            {
                SpawnRegistration.Add(sType, new SpawnRegistrationInfo { SpawnPosition = position, SpawnTime = Time.time });
            }
        }

        private void OnDestroy()
        {
            // The flag makes sure the store observer is removed only once.
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
