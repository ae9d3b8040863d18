/*
 * Streams track chunks along z ahead of the bird. BuildLevelStart lays the start chunk at the
 * origin and fills up to ViewMinLength. Update then advances the current chunk as the bird passes
 * each one and adds a new chunk whenever the built track ahead drops below ViewMinLength. Every
 * chunk's prefab, starting random state and z are kept in _ChunkHistory, so ResetToCheckpoint can
 * rebuild the same layout. ActivateCheckpoint drops history from before the checkpoint. Store
 * events arrive through Refresh and drive these steps.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FlyAngry
{
    public class ChunkManager : FluxBaseRenderer
    {
        public ChunkList ChunkList;

        /// <summary>
        /// Minimum distance of built track kept ahead of the bird, and the length filled at level
        /// start.
        /// </summary>
        public int ViewMinLength = 1500;

        private Transform _BirdTransform;

        /// <summary>
        /// Chunks ahead of _CurrentChunk in z order; _InActiveChunk is the one just passed and
        /// stays alive until the next advance.
        /// </summary>
        private Queue<BaseChunk> _ActiveChunks;
        private BaseChunk _InActiveChunk;
        private List<ChunkRandomState> _ChunkHistory;
        /// <summary>
        /// Index of the next history entry to build. When it equals the history count, Update
        /// generates fresh chunks instead of replaying saved ones.
        /// </summary>
        private int _HistoryIndex;

        public BaseChunk CurrentChunk { get { return _CurrentChunk; } }
        private BaseChunk _CurrentChunk;

        public BaseChunk NextChunk { get; private set; }

        private BaseChunk _LastChunk;

        public static ChunkManager Instance { get; private set; }

        public Dictionary<SpawnType, SpawnRegistrationInfo> SpawnRegistration { get; private set; }

        private FlyAngryStore _Store;

        private List<CheckpointState> _CheckpointList;
        private int _CurrentCP;

        private bool _HasReachedEnd;

        private bool _Uregistered;

        private MyRandom _Random;

        /// <summary>
        /// z at which the last challenge chunk was placed.
        /// </summary>
        private float _LastChallenge;

        /// <summary>
        /// Challenges are drawn from _CurChallengeChunkList without replacement, and the list is
        /// refilled from _ChallengeChunkList once it is emptied.
        /// </summary>
        private List<ChallengeChunk> _CurChallengeChunkList;
        private List<ChallengeChunk> _ChallengeChunkList;

        private bool _IsSequence;
        private int _SequenceIndex;
        void Start()
        {
            Instance = this;
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);
            _ChunkHistory = new List<ChunkRandomState>();
            SpawnRegistration = new Dictionary<SpawnType, SpawnRegistrationInfo>();

            #region level dependencies
            if (ChunkList == null)
            {
                ChunkList = _Store.LevelParameters.ChunkList;
            }

            if (_Store.LevelParameters.ChunkSequence != null && _Store.LevelParameters.ChunkSequence.Count > 0)
            {
                _IsSequence = true;
            }
            _SequenceIndex = 0;

            // In sequence mode, the level length becomes the sum of the lengths of all sequence
            // entries except the last, which is the z where the last chunk starts. Entries of 250,
            // 500 and 1000 give a level length of 750.
            if (_IsSequence)
            {
                _Store.LevelParameters.LevelLength = 0;
                for (int i = 0; i < _Store.LevelParameters.ChunkSequence.Count - 1; i++)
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
                    // Checkpoints are spread evenly and snapped down to a multiple of 250. A level
                    // length of 10000 with 3 checkpoints gives 2500, placing them at 2500, 5000
                    // and 7500. A level length of 5000 with 2 gives 1666, which floors to 1500, is
                    // under 2000, and so leaves the list empty.
                    float cpDist = _Store.LevelParameters.LevelLength / (float)(_Store.LevelParameters.CheckPointCount + 1);
                    cpDist = Mathf.Floor(cpDist / 250f) * 250f;
                    if (cpDist >= 2000)
                    {
                        float containerLength = 0;
                        for (int i = 0; i < _Store.LevelParameters.CheckPointCount; i++)
                        {
                            containerLength += cpDist;

                            _CheckpointList.Add(new CheckpointState(containerLength));
                        }
                    }
                }
                _LastChallenge = 0;

                _CurChallengeChunkList = new List<ChallengeChunk>();
                _ChallengeChunkList = new List<ChallengeChunk>();
                if (ChunkList.TypeDictionary.ContainsKey(ChunkType.Challenge))
                {
                    var cList = ChunkList.TypeDictionary[ChunkType.Challenge].LengthDictionary[LengthType.Quadruple].PrefabList;
                    if (cList.Count == 0)
                    {
                        Debug.LogError("There are empty entries in the Challenges ChunkList. FIX IT!");
                    }
                    for (int i = 0; i < cList.Count; i++)
                    {
                        var chalChunk = cList[i].GetComponent<ChallengeChunk>();

                        // Challenge prefabs are kept when their ChallengeType is none or when the
                        // level gives that spawn type a positive weight.
                        if ((chalChunk != null && chalChunk.ChallengeType == SpawnType.none)
                            || (_Store.LevelParameters.SpawnParameters.SpawnRequirmentsDictionary.ContainsKey(chalChunk.ChallengeType)
                                && _Store.LevelParameters.SpawnParameters.SpawnRequirmentsDictionary[chalChunk.ChallengeType].Weight > 0))
                        {
                            _ChallengeChunkList.Add(chalChunk);
                        }
                    }

                    _CurChallengeChunkList = new List<ChallengeChunk>(_ChallengeChunkList);
                }
            }
            #endregion
            // The seed comes from RNGSeed when OverrideSeed is set and from the level ID
            // otherwise, with the same offset added in both cases.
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

        void Update()
        {
            if (_BirdTransform != null && _CurrentChunk != null)
            {
                // The current chunk changes only when the bird is past its far end and at least
                // one chunk is queued. The chunk left behind is kept as _InActiveChunk, and the
                // one before it is despawned.
                if (_CurrentChunk.transform.position.z + _CurrentChunk.Length < _BirdTransform.position.z && _ActiveChunks.Count > 0)
                {
                    if (_InActiveChunk != null)
                    {
                        _InActiveChunk.Despawn();
                    }

                    _InActiveChunk = _CurrentChunk;
                    _CurrentChunk = _ActiveChunks.Dequeue();
                    if(_ActiveChunks.Count > 0)
                    {
                        NextChunk = _ActiveChunks.Peek();
                    }
                }

                float lastChunkLength = _LastChunk.transform.position.z + _LastChunk.Length;
                if(lastChunkLength - _BirdTransform.position.z < ViewMinLength)
                {
                    // New chunks are generated only after every history entry has been rebuilt and
                    // the level end has not been placed. Otherwise the next saved entry is
                    // replayed.
                    if(_HistoryIndex == _ChunkHistory.Count && !_HasReachedEnd)
                    {
                        GameObject prefab;
                        if(_IsSequence)
                        {
                            prefab = GetNextInSequence();

                        }
                        else
                        {
                            prefab = GetRandomChunkType(lastChunkLength);
                        }
                        // A null prefab stops this frame's work without adding a chunk.
                        if(prefab == null)
                        {
                            Debug.LogError("Chunk listing has a null prefab!!!");
                            return;
                        }

                        BaseChunk chunk = Instantiate(prefab, transform).GetComponent<BaseChunk>();
                        chunk.transform.localPosition = new Vector3(0, 0, lastChunkLength);
                        chunk.PrefabName = prefab.name;
                        chunk.name = "chunk " + _HistoryIndex;

                        chunk.PreviousChunk = _LastChunk;
                        _LastChunk = chunk;

                        _ActiveChunks.Enqueue(chunk);
                        // The state is captured before Initialize and stored with the prefab and
                        // z, so a later rebuild can pass the same state back in.
                        var curState = _Random.State;
                        chunk.Initialize(this, _Random, curState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);

                        _ChunkHistory.Add(new ChunkRandomState(prefab, curState, (int)lastChunkLength));
                        _HistoryIndex++;
                    }
                    else
                    {
                        if(_ChunkHistory.Count > _HistoryIndex)
                        {
                            ChunkRandomState state = _ChunkHistory[_HistoryIndex];

                            BaseChunk chunk = Instantiate(state.ChunkPrefab, transform).GetComponent<BaseChunk>();
                            chunk.transform.localPosition = new Vector3(0, 0, lastChunkLength);

                            chunk.PreviousChunk = _LastChunk;
                            _LastChunk = chunk;

                            _ActiveChunks.Enqueue(chunk);
                            // A replayed chunk gets the random state it was first built with, so
                            // its spawns are drawn from that same state.
                            chunk.Initialize(this, _Random, state.State, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);

                            _HistoryIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the prefab that starts at zNextPos. It returns the End chunk when zNextPos is
        /// exactly the level length, and a pathway no longer than the gap when within 1000 of the
        /// end. Likewise it returns a checkpoint chunk when exactly at the next checkpoint, and a
        /// fitted pathway when less than 1000 before it. Otherwise a challenge is placed when
        /// allowed, except right after a checkpoint. For example, with a level length of 3000 and
        /// zNextPos 2250, only lengths up to 750 qualify. These exact matches work because chunk
        /// lengths and checkpoint positions are multiples of 250.
        /// </summary>
        private GameObject GetRandomChunkType(float zNextPos)
        {
            int levelLength = _Store.LevelParameters.LevelLength;
            bool hasChallenge = false;
                
            // A challenge is allowed only while the pool is non-empty and more than
            // ChallengeRestrictionDistance has passed since the last one.
            if (_CurChallengeChunkList.Count > 0 && (zNextPos - _LastChallenge) > _Store.LevelParameters.ChallengeRestrictionDistance)
            {
                hasChallenge = true;
            }

            // A level length of zero or less gives an endless run of pathway chunks.
            if (levelLength > 0)
            {
                int endViewDistance = 1000;
                int distToEnd = (int)(_Store.LevelParameters.LevelLength - zNextPos);
                if (distToEnd == 0)
                {
                    _HasReachedEnd = true;
                    return GetRandomChunk(ChunkType.End);
                }
                if (distToEnd <= endViewDistance)
                {
                    return GetRandomChunk(ChunkType.Pathway, distToEnd);
                }
                if (_Store.LevelParameters.CheckPointCount > 0)
                {
                    if (_CurrentCP < _CheckpointList.Count)
                    {
                        int distToChkPnt = (int)(_CheckpointList[_CurrentCP].Pos - zNextPos);
                        if (distToChkPnt == 0)
                        {
                            _CurrentCP++;
                            return GetRandomChunk(ChunkType.Checkpoint);
                        }

                        // Challenges are placed only when more than 1000 units remain before the
                        // next checkpoint.
                        if (hasChallenge && distToChkPnt > endViewDistance)
                        {
                            _LastChallenge = zNextPos;
                            return GetRandomChallengeChunk();
                        }

                        if (distToChkPnt < endViewDistance)
                        {
                            return GetRandomChunk(ChunkType.Pathway, distToChkPnt);
                        }
                    }
                }
                if (_LastChunk.ChunkType == ChunkType.Checkpoint)
                {
                    return GetRandomChunk(ChunkType.Pathway);
                }
                if (hasChallenge)
                {
                    _LastChallenge = zNextPos;
                    return GetRandomChallengeChunk();
                }
            }

            return GetRandomChunk(ChunkType.Pathway);

        }

        /// <summary>
        /// Walks back from the newest chunk through PreviousChunk and returns the first one that
        /// starts strictly before z. With chunks starting at 0, 500 and 1000, z 750 returns the
        /// chunk at 500. It returns null when no linked chunk starts before z.
        /// </summary>
        public BaseChunk GetChunkAtZ(float z)
        {
            BaseChunk chunk = _LastChunk;

            while(chunk != null)
            {
                if(chunk.transform.position.z < z)
                {
                    return chunk;
                }
                chunk = chunk.PreviousChunk;
            }
            return null;
        }

        private GameObject GetRandomChallengeChunk()
        {
            int r = _Random.Range(0, _CurChallengeChunkList.Count);

            GameObject prefab = _CurChallengeChunkList[r].gameObject;
            _CurChallengeChunkList.RemoveAt(r);
            if (_CurChallengeChunkList.Count == 0)
            {
                _CurChallengeChunkList = new List<ChallengeChunk>(_ChallengeChunkList);
            }
            Debug.LogError("GetRandomChallengeChunk: " + prefab.name);
            return prefab;
        }

        /// <summary>
        /// Each length key is equally likely, whatever the number of prefabs under it, and then a
        /// prefab is picked uniformly within that length.
        /// </summary>
        private GameObject GetRandomChunk(ChunkType cType)
        {
            List<LengthType> availableLengths = ChunkList.TypeDictionary[cType].LengthDictionary.Keys.ToList();

            LengthType lType = availableLengths[_Random.Range(0, availableLengths.Count)];

            var cList = ChunkList.TypeDictionary[cType].LengthDictionary[lType].PrefabList;
            if (cList.Count == 0)
            {
                Debug.LogError("There are empty entries in the ChunkList. FIX IT!");
            }

            return cList[_Random.Range(0, cList.Count)];
        }

        /// <summary>
        /// Only lengths with (key + 1) * 250 &lt;= maxSize are candidates, so a maxSize of 600
        /// allows the 250 and 500 lengths.
        /// </summary>
        private GameObject GetRandomChunk(ChunkType cType, float maxSize)
        {
            List<LengthType> availableLengths = new List<LengthType>();
            foreach (var ltList in ChunkList.TypeDictionary[cType].LengthDictionary)
            {
                if (((int)ltList.Key + 1) * 250 <= maxSize)
                {
                    availableLengths.Add(ltList.Key);
                }
            }

            if (availableLengths.Count == 0)
            {
                Debug.LogError("Chunk length list is empty: " + cType + " max: " + maxSize);

                if (ChunkList.TypeDictionary.ContainsKey(cType))
                {
                    Debug.LogError(" length dict: " + ChunkList.TypeDictionary[cType].LengthDictionary.Count);
                }
            }

            LengthType lType = availableLengths[_Random.Range(0, availableLengths.Count)];
            var cList = ChunkList.TypeDictionary[cType].LengthDictionary[lType].PrefabList;
            if (cList.Count == 0)
            {
                Debug.LogError("There are empty entries in the ChunkList. FIX IT!");
            }

            return cList[_Random.Range(0, cList.Count)];
        }

        /// <summary>
        /// Hands out sequence entries in order and sets _HasReachedEnd once the last one has been
        /// returned.
        /// </summary>
        private GameObject GetNextInSequence()
        {
            BaseChunk chunk = _Store.LevelParameters.ChunkSequence[_SequenceIndex];
            _SequenceIndex++;
            if(_SequenceIndex == _Store.LevelParameters.ChunkSequence.Count)
            {
                _HasReachedEnd = true;
            }

            return chunk.gameObject;
        }

        /// <summary>
        /// History entry 0 is the start chunk, so _HistoryIndex starts at 1. The start chunk
        /// becomes _CurrentChunk and is not queued. Pathway chunks are sized to the remaining gap
        /// so the filled length lands on ViewMinLength, and one is added per frame before
        /// MapInitialized is dispatched.
        /// </summary>
        IEnumerator BuildLevelStart()
        {
            int totalLength = 0;
            _HistoryIndex = 1;
            _ActiveChunks = new Queue<BaseChunk>();
            GameObject prefab;
            if (_IsSequence)
            {
                prefab = GetNextInSequence();
            }
            else
            {
                prefab = GetRandomChunk(ChunkType.Start, 1000);
            }
            StartChunk startChunk = Instantiate(prefab, transform).GetComponent<StartChunk>();
            startChunk.transform.position = Vector3.zero;
            var curState = _Random.State;

            startChunk.Initialize(this, _Random, curState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);

            _ChunkHistory.Add(new ChunkRandomState(prefab, curState, 0));
            totalLength = startChunk.Length;
            _CurrentChunk = startChunk;
            NextChunk = null;
            while (totalLength < ViewMinLength)
            {
                if (_IsSequence)
                {
                    prefab = GetNextInSequence();
                }
                else
                {
                    prefab = GetRandomChunk(ChunkType.Pathway, ViewMinLength - totalLength);
                }
                BaseChunk chunk = Instantiate(prefab, transform).GetComponent<BaseChunk>();
                chunk.transform.localPosition = new Vector3(0, 0, totalLength);
                if (NextChunk == null)
                {
                    NextChunk = chunk;
                }
                chunk.PreviousChunk = _LastChunk;
                _LastChunk = chunk;

                _ActiveChunks.Enqueue(chunk);
                curState = _Random.State;
                chunk.Initialize(this, _Random, curState, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);

                _ChunkHistory.Add(new ChunkRandomState(prefab, curState, totalLength));
                chunk.PrefabName = prefab.name;
                chunk.name = "chunk " + _HistoryIndex;

                totalLength += chunk.Length;
                _HistoryIndex++;



                yield return new WaitForEndOfFrame();
            }

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new MapInitialized { Position = startChunk.SlingshotAnchor.position });
        }

        IEnumerator ResetToCheckpoint()
        {
            // Clearing the bird pauses Update until the next slingshot shot. Clearing the
            // registrations means spawn checks start fresh.
            _BirdTransform = null;
            SpawnRegistration.Clear();
            while (_ActiveChunks.Count > 0)
            {
                _ActiveChunks.Dequeue().Despawn();
            }

            if (_CurrentChunk != null)
            {
                _CurrentChunk.Despawn();
            }

            _HistoryIndex = 0;
            int totalLength = 0;
            NextChunk = null;
            // Chunks are rebuilt from history at their saved z and random state until
            // ViewMinLength is covered or history runs out. Entry 0 becomes the current chunk, and
            // later entries are queued.
            while (totalLength < ViewMinLength && _HistoryIndex < _ChunkHistory.Count)
            {
                ChunkRandomState state = _ChunkHistory[_HistoryIndex];
                var prefab = state.ChunkPrefab;
                BaseChunk chunk = Instantiate(prefab, transform).GetComponent<BaseChunk>();
                chunk.transform.localPosition = new Vector3(0, 0, state.ZPos);
                chunk.PrefabName = prefab.name;
                chunk.name = "chunk " + _HistoryIndex;

                chunk.PreviousChunk = _HistoryIndex == 0 ? null : _LastChunk;
                _LastChunk = chunk;
                if (_HistoryIndex == 0)
                {
                    _CurrentChunk = chunk;
                }
                else
                {
                    

                    if(NextChunk == null)
                    {
                        NextChunk = chunk;
                    }
                    _LastChunk = chunk;
                    _ActiveChunks.Enqueue(chunk);
                    

                }

                chunk.Initialize(this, _Random, state.State, _Store.LevelParameters.SpawnParameters, _Store.EaseTier);
                totalLength += chunk.Length;
                _HistoryIndex++;



                yield return new WaitForEndOfFrame();
            }
            if(_HistoryIndex == _ChunkHistory.Count)
            {
                _HistoryIndex--;
            }
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new MapLoaded());
        }

        /// <summary>
        /// A slingshot shot gives Update the bird to follow. A checkpoint load rebuilds the track
        /// from history, and checkpoint activation trims that history.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is SlingshotFiredEvent)
            {
                _BirdTransform = FlyAngryStore.Instance.CurrentBird.transform;
            }
            else if (refreshEvent is LoadMapEvent)
            {

            }
            else if (refreshEvent is LoadCheckPointEvent)
            {
                StartCoroutine(ResetToCheckpoint());
            }
            else if(refreshEvent is CheckpointActivatedEvent) {
                ActivateCheckpoint();
            }
        }

        /// <summary>
        /// Finds the first entry past the checkpoint z, steps back to the last entry at or before
        /// it, and removes everything earlier. _HistoryIndex is shifted by the same count so it
        /// still points at the same entry. With entries at 0, 500, 1000, 1500 and 2000 and a
        /// checkpoint at 1200, two entries are removed, history starts at 1000, and an index of 5
        /// becomes 3.
        /// </summary>
        private void ActivateCheckpoint()
        {
            
            int index = 0;
            for (; index < _ChunkHistory.Count; index++)
            {
                if (_ChunkHistory[index].ZPos > _Store.CurrentCheckpoint.z)
                {
                    break;
                }
            }
            index--;
            _HistoryIndex -= index;
            _ChunkHistory.RemoveRange(0, index);
            index = 0;
        }

        /// <summary>
        /// Keeps only the latest position and Time.time for each spawn type, overwriting the
        /// previous record.
        /// </summary>
        public void RegisterSpawn(SpawnType sType, Vector3 position)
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

        /// <summary>
        /// The flag makes sure the store is unregistered from at most once.
        /// </summary>
        private void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }

        /// <summary>
        /// What a chunk needs to be rebuilt the same way: its prefab, the random state handed to
        /// Initialize, and the z where it starts.
        /// </summary>
        private class ChunkRandomState
        {
            public GameObject ChunkPrefab;
            public Random.State State;
            public int ZPos;

            public ChunkRandomState(GameObject chunkPrefab, Random.State state, int zPos)
            {
                ChunkPrefab = chunkPrefab;
                State = state;
                ZPos = zPos;
            }
        }

        struct CheckpointState
        {
            /// <summary>
            /// z at which a checkpoint chunk must start for GetRandomChunkType to place it.
            /// </summary>
            public float Pos;
            public bool Activated;
            public CheckpointState(float pos)
            {
                Pos = pos;
                Activated = false;
            }
        }
    }
}
