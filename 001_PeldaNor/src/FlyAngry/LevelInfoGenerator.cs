/*
 * Builds a level layout offline from LevelParameters and writes one CSV per level that lists each
 * chunk and the spawn points it enables. Generate calls Init to place the checkpoints, keep the
 * challenge chunks whose type has positive weight, and seed the random generator from the level
 * ID. It then appends a start chunk, pathway chunks up to ViewMinLength, and chunks picked by
 * GetRandomChunkType until the running length passes LevelLength. GenerateAll repeats this for
 * every campaign entry, overwriting Parameters each time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using Sirenix.OdinInspector;

namespace FlyAngry
{
    public class LevelInfoGenerator : MonoBehaviour
    {
        /// <summary>
        /// Generate compares this against the running length; only pathway chunks fill this
        /// stretch.
        /// </summary>
        public int ViewMinLength = 1500;//this is the distance at the start of a level that should not contain any special entities
        public CampaignLevelList LevelList;
        public ChunkList ChunkList;
        public LevelParameters Parameters;

        private MyRandom _Random;
        /// <summary>
        /// Position of the last challenge placed; the next one needs more than 5000 units of
        /// distance from it.
        /// </summary>
        private float _LastChallenge;
        private List<ChallengeChunk> _ChallengeChunkList;
        /// <summary>
        /// The current checkpiont index, we add one when we spawn a checkpoint
        /// </summary>
        private int _CurrentCP;
        /// <summary>
        /// The positions of the checkpoints that will spawn during the level
        /// </summary>
        private List<float> _CheckpointList;

        /// <summary>
        /// Checkpoints split the level evenly and are rounded to multiples of 250. For example,
        /// LevelLength 10000 with 2 checkpoints gives a spacing of 3333.3, which rounds to
        /// positions 3250 and 6750. Rounding keeps them on the 250-unit steps used for chunk sizes,
        /// so the cpDiff == 0 test in GetRandomChunkType can match.
        /// </summary>
        private void Init()
        {
            if (Parameters.CheckPointCount>0)
            {
                _CurrentCP = 0;
                _CheckpointList = new List<float>();
                var diff = (float)Parameters.LevelLength / (float)(Parameters.CheckPointCount + 1);
                var tDiff = 0f;
                for (int i = 0; i < Parameters.CheckPointCount; i++)
                {
                    tDiff += diff;
                    _CheckpointList.Add(Mathf.Round(tDiff / 250f) * 250f);
                }
            }
            _LastChallenge = 0;
            _ChallengeChunkList = new List<ChallengeChunk>();
            // Candidates come only from the Quadruple length bucket, so a Challenge entry needs
            // that key.
            if (ChunkList.TypeDictionary.ContainsKey(ChunkType.Challenge))
            {
                var cList = ChunkList.TypeDictionary[ChunkType.Challenge].LengthDictionary[LengthType.Quadruple].PrefabList;//just create from the long list

                if (cList.Count == 0)
                {
                    Debug.LogError("There are empty entries in the Challenges ChunkList. FIX IT!");
                }
                for (int i = 0; i < cList.Count; i++)
                {
                    var ccs = cList[i].GetComponent<ChallengeChunk>();
                    // A challenge is kept only if its type has a spawn requirement with weight
                    // above zero.
                    if (ccs != null && Parameters.SpawnParameters.SpawnRequirmentsDictionary.ContainsKey(ccs.ChallengeType) && Parameters.SpawnParameters.SpawnRequirmentsDictionary[ccs.ChallengeType].Weight > 0)
                        _ChallengeChunkList.Add(ccs);
                }
                Debug.LogError("Challenges selected: " + _ChallengeChunkList.Count);
            }
            // The generator is reseeded on every Init, so each Generate call starts a fresh
            // sequence derived from LevelID.
            _Random = new MyRandom(Parameters.LevelID + 1337000);
        }

        [ShowInInspectorAttribute]
        void GenerateAll()
        {
            // Once this finishes, Parameters holds the last level in the dictionary.
            foreach (var kpair in LevelList.LevelDictionary)
            {
                Parameters = kpair.Value;
                Generate();
            }
        }

        [ShowInInspectorAttribute]
        void Generate()
        {
            // Init has to run first because it resets the checkpoint index, the last challenge
            // position and the generator.
            Init();
            List<ChunkSpawnInfo> spawnInfoList = new List<ChunkSpawnInfo>();
            Debug.LogError("Generating level " + Parameters.LevelID + " with length " + Parameters.LevelLength);
            int levelLength = 0;
            // The start chunk is drawn from lengths up to 1000.
            var c = GetRandomChunk(ChunkType.Start, 1000).GetComponent<BaseChunk>();
            levelLength = c.Length;
            spawnInfoList.Add(GetChunkInfo(c, Parameters.SpawnParameters));
            // The size limit passed in is the remaining gap. For example, after a 750-long start
            // chunk the next pathway may be at most 750 long.
            while (levelLength < ViewMinLength)//making sure the area before view is devoid of anything interesting
            {
                c = GetRandomChunk(ChunkType.Pathway, ViewMinLength - levelLength).GetComponent<BaseChunk>();
                spawnInfoList.Add(GetChunkInfo(c, Parameters.SpawnParameters));
                levelLength += c.Length;
            }
            // When the length lands exactly on LevelLength, GetRandomChunkType returns an End
            // chunk, which pushes the length past the limit and ends the loop.
            while (levelLength <= Parameters.LevelLength)
            {
                c = GetRandomChunkType(levelLength, c).GetComponent<BaseChunk>();
                spawnInfoList.Add(GetChunkInfo(c, Parameters.SpawnParameters));
                levelLength += c.Length;
            }

            float avg = 0;
            int avgCount = 0;
            string chunksConcat = "";
            foreach (var s in spawnInfoList)
            {
                // GetTableStr runs CalcAvg, so AvgBadness is set before the check below reads it.
                chunksConcat += s.GetTableStr() + "\r\n\r\n";
                // Only chunks with a negative average count. Chunk averages of -2, 0 and -4 give a
                // level average of -3.
                if (s.AvgBadness < 0)
                {
                    avg += s.AvgBadness;
                    avgCount++;
                }
            }
            if (avgCount>0)
            avg /= avgCount;
            string concat = "Level:," + Parameters.LevelID + "\r\nLevel Length:," + Parameters.LevelLength + "\r\nAvg Level BadNess:, " + avg + "\r\n\r\nChunk List:\r\n" + chunksConcat;
            // Written relative to the working directory, e.g. "level12.csv"; an existing file with
            // that name is replaced.
            File.WriteAllText("level" + Parameters.LevelID + ".csv", concat);
        }

        /// <summary>
        /// The order of checks decides the chunk. Exactly at the end it returns an End chunk;
        /// within 1000 of the end it returns a pathway limited to the gap. Before the next
        /// checkpoint it returns a checkpoint or a limited pathway, or a challenge if one is due.
        /// After a checkpoint it returns a free pathway; otherwise it returns a due challenge or a
        /// pathway.
        /// </summary>
        private GameObject GetRandomChunkType(float zNextPos, BaseChunk lastChunk)
        {
            var levelLength = Parameters.LevelLength;
            bool challengeValid= false ;
            // Challenges require both candidates and a gap of more than 5000 since the last one.
            if (_ChallengeChunkList.Count > 0 && zNextPos - _LastChallenge > 5000)//we need a minimum amount of path from the last chunk to the next challenge
            {
                challengeValid = true;    
            }
            if (levelLength > 0)
            {
                int minChunkLength = 1000;
                // Truncated to an int, e.g. LevelLength 10000 at position 9250 gives 750, so the
                // next pathway can be at most 750 long.
                var diff = (int)(Parameters.LevelLength - zNextPos);
                if (diff == 0)//last position
                {
                    return GetRandomChunk(ChunkType.End);
                }
                else if (diff <= minChunkLength)//small enough to just use some path
                {
                    return GetRandomChunk(ChunkType.Pathway, diff);
                }
                else
                {
                    if (Parameters.CheckPointCount > 0 && _CurrentCP < _CheckpointList.Count)
                    {
                        // For example, a checkpoint at 3250 from position 2500 gives 750, so a
                        // pathway of at most 750 fills the gap. When cpDiff is exactly 1000,
                        // neither limited branch matches and selection falls through to the checks
                        // below.
                        var cpDiff = (int)(_CheckpointList[_CurrentCP] - zNextPos);
                        if (cpDiff == 0)//we are just spawned a checkpoint
                        {
                            // The index advances before returning, so the next call aims at the
                            // following checkpoint.
                            _CurrentCP++;
                            return GetRandomChunk(ChunkType.Checkpoint);
                        }
                        else if (challengeValid && cpDiff > minChunkLength)
                        {
                            _LastChallenge = zNextPos;
                            return GetRandomChallengeChunk();
                        }
                        else if (cpDiff < minChunkLength) 
                        {                          
                            return GetRandomChunk(ChunkType.Pathway, cpDiff);
                        }
                    }
                    if (lastChunk.ChunkType == ChunkType.Checkpoint)//we dont want chech poitns back to back, unless there really wasn't anything
                    {
                        // No size limit here, since no checkpoint constrains this branch.
                        return GetRandomChunk(ChunkType.Pathway);
                    }
                    if (challengeValid)
                    {
                        _LastChallenge = zNextPos;
                        return GetRandomChallengeChunk();
                    }
                }
            }
            // Reached when LevelLength is 0 or less, or when no challenge is due.
            return GetRandomChunk(ChunkType.Pathway);
        }

        /// <summary>
        /// Only reached through challengeValid, which requires a non-empty list.
        /// </summary>
        private GameObject GetRandomChallengeChunk()
        {           
           return _ChallengeChunkList[_Random.Range(0, _ChallengeChunkList.Count)].gameObject;
        }

        /// <summary>
        /// A length bucket is chosen before a prefab within it, so how often a prefab appears
        /// depends on how many others share its bucket.
        /// </summary>
        private GameObject GetRandomChunk(ChunkType cType)
        {
            List<LengthType> lengthTypeList = ChunkList.TypeDictionary[cType].LengthDictionary.Keys.ToList();
            LengthType type = lengthTypeList[_Random.Range(0, lengthTypeList.Count)];
            List<GameObject> typeList = ChunkList.TypeDictionary[cType].LengthDictionary[type].PrefabList;
            if (typeList.Count == 0)
            {
                Debug.LogError("There are empty entries in the ChunkList. FIX IT!");
            }
            return typeList[_Random.Range(0, typeList.Count)];
        }

        private GameObject GetRandomChunk(ChunkType cType, float maxSize)
        {
            var validList = new List<LengthType>();
            foreach (var kpair in ChunkList.TypeDictionary[cType].LengthDictionary)
            {
                // A length type's size is taken as (enum value + 1) × 250, so with maxSize 750 the
                // values 0, 1 and 2 qualify.
                if ((((int)kpair.Key) + 1) * 250 <= maxSize)//we probably should make a dictionary instead of list, but come on
                    validList.Add(kpair.Key);
            }
            // Only logs; selection still goes ahead on the empty list.
            if (validList.Count == 0)
            {
                Debug.LogError("Chunk length list is empty: " + cType + " max: " + maxSize);
                if (ChunkList.TypeDictionary.ContainsKey(cType))
                    Debug.LogError(" length dict: " + ChunkList.TypeDictionary[cType].LengthDictionary.Count);
            }
            LengthType type = validList[_Random.Range(0, validList.Count)];
            List<GameObject> typeList = ChunkList.TypeDictionary[cType].LengthDictionary[type].PrefabList;
            if (typeList.Count == 0)
            {
                Debug.LogError("There are empty entries in the ChunkList. FIX IT!");
            }
            return typeList[_Random.Range(0, typeList.Count)];
        }

        /// <summary>
        /// Copies the chunk's length, type and name. For each child holding a BaseSpawnPoint, it
        /// writes the level's weight for that type into the spawn point (keeping the existing
        /// weight when the type has no entry) and records the type and goodness only if the weight
        /// is positive.
        /// </summary>
        private ChunkSpawnInfo GetChunkInfo(BaseChunk chunk, LevelSpawnParameters parameters)
        {
            var chunkSpawnInfo = new ChunkSpawnInfo();
            chunkSpawnInfo.SpawnInfoList = new List<KeyValuePair<SpawnType, float>>();
            chunkSpawnInfo.Length = chunk.Length;
            chunkSpawnInfo.ChunkType = chunk.ChunkType;
            chunkSpawnInfo.Name = chunk.name;
            var root = chunk.SpawnRoot;

            if (root==null || root.childCount == 0)
                return chunkSpawnInfo;
               
            for (int i = 0; i < root.childCount; i++)
            {
                var sPoint = root.GetChild(i).GetComponent<BaseSpawnPoint>();
                if (sPoint == null)
                    continue;

                if (parameters.SpawnRequirmentsDictionary.ContainsKey(sPoint.SpawnType))
                    sPoint.Weight = parameters.SpawnRequirmentsDictionary[sPoint.SpawnType].Weight;
                //fetch the difficulty preference from the level, disable it if it's set to zero
                if (sPoint.Weight > 0)
                {
                    chunkSpawnInfo.SpawnInfoList.Add(new KeyValuePair<SpawnType, float>(sPoint.SpawnType, sPoint.GoodnessLevel));
                }               
            }
            return chunkSpawnInfo;
        }

        /// <summary>
        /// One block of the CSV output, holding one chunk's details and the spawn points it
        /// enables.
        /// </summary>
        class ChunkSpawnInfo
        {
            public ChunkType ChunkType;
            public string Name;
            public int Length;
            public List<KeyValuePair<SpawnType, float>> SpawnInfoList;
            /// <summary>
            /// Mean of the negative goodness values only; 0 when there are none.
            /// </summary>
            public float AvgBadness;

            public void CalcAvg()
            {
                float val = 0;
                float count = 0f;
                AvgBadness = 0;
                foreach (var kPair in SpawnInfoList)
                {
                    if (kPair.Value < 0)
                    {
                        val += kPair.Value;
                        count += 1.0f;
                    }
                }
                if (count > 0)
                    AvgBadness = val / count;
            }

            /// <summary>
            /// Spawn types appear in enum order, one line per type present, with each recorded
            /// value appended, e.g. a type name followed by ",-1,-0.5".
            /// </summary>
            public string GetTableStr()
            {
                CalcAvg();
                string s = "";
                s += "Name," + Name + "\r\n";
                s += "ChunkType," + ChunkType + "\r\n";
                s += "Length," + Length + "\r\n";
                s += "Average Badness," + AvgBadness + "\r\n";
                foreach (var enumValue in Enum.GetValues(typeof(SpawnType)))
                {
                    string add = "";
                    foreach (var kpair in SpawnInfoList)
                    {
                        if (kpair.Key == (SpawnType)enumValue)
                        {
                            if (string.IsNullOrEmpty(add))
                                add = enumValue.ToString();
                            add += "," + kpair.Value;
                        }
                    }
                    if (!string.IsNullOrEmpty(add))
                        s += add + "\r\n";
                }
                return s;
            }
        }
    }
}
