/*
 * Rebuilds what one track segment holds. Each ResizeStatues call first clears out the previous
 * towers, fans, free coins, pigs and blocker. Towers are deleted, and the rest go back to
 * FlyAngryStore's MainPool. It then spawns new ones for the given index and decides whether the
 * segment's checkpoint is shown. The lists and _Blocker record what this segment owns, so the next
 * call can remove exactly those objects. Pigs arrive a frame later through coroutines that append
 * to _PigList, and Start builds the segment once with index 0.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class BlockHandler : MonoBehaviour
    {
        public GameObject BlockRoot;
        public Transform StatueRoot;
        public Transform PigRoot;
        public Transform ObstacleRoot;
        public BuildingTower TowerPrefab;
        public GameObject CoinPrefab;
        public GameObject PigPrefab;
        public GameObject FanPrefab;
        public CheckpointControl Checkpoint;
        public List<GameObject> BlockerPrefabList;
        


        /// <summary>
        /// Objects this segment spawned; ResizeStatues creates each list on first use and empties
        /// it on later calls.
        /// </summary>
        private List<BuildingTower> _TowerList;
        private List<Egg> _CoinList;
        private List<PigChoppaControler> _PigList;
        private List<FanControl> _FanList;

        private GameObject _Blocker;

        private bool _LastWasWall;


        private void Start()
        {
            ResizeStatues(0);
        }

        /// <summary>
        /// curIndex 0 or below spawns no pigs, a negative curIndex also skips the blocker, and
        /// isRespawn true skips only the blocker. Example: ResizeStatues(3, true) places pigs at
        /// every PigRoot child but no blocker, while ResizeStatues(0) places a blocker but no pigs.
        /// </summary>
        public void ResizeStatues(int curIndex, bool isRespawn = false)
        {
            if (_TowerList != null)
            {
                for (int i = 0; i < _TowerList.Count; i++)
                {
                    _TowerList[i].Delete();
                }

                _TowerList.Clear();
            }
            else
            {
                _TowerList = new List<BuildingTower>();
            }

            if (_FanList != null)
            {
                for (int i = 0; i < _FanList.Count; i++)
                {
                    FlyAngryStore.Instance.MainPool.Despawn(_FanList[i].gameObject);
                }

                _FanList.Clear();
            }
            else
            {
                _FanList = new List<FanControl>();
            }

            if (_CoinList != null)
            {
                for (int i = 0; i < _CoinList.Count; i++)
                {
                    // Coins whose Target is set are not despawned here; they are only dropped from
                    // the list.
                    if (_CoinList[i] != null && _CoinList[i].Target == null)
                        FlyAngryStore.Instance.MainPool.Despawn(_CoinList[i].gameObject);
                }

                _CoinList.Clear();
            }
            else
            {
                _CoinList = new List<Egg>();
            }

            if (_PigList != null)
            {
                for (int i = 0; i < _PigList.Count; i++)
                {
                    if (_PigList[i] != null)
                        FlyAngryStore.Instance.MainPool.Despawn(_PigList[i].gameObject);
                }

                _PigList.Clear();
            }
            else
            {
                _PigList = new List<PigChoppaControler>();
            }

            if (_Blocker != null)
                FlyAngryStore.Instance.MainPool.Despawn(_Blocker);
            // Cleared even when already null, so a skipped blocker spawn below leaves no stale
            // reference for the next call.
            _Blocker = null;


            StartCoroutine(CreateBuilding(curIndex));

            if (PigRoot != null)
            {
                if (curIndex > 0)
                {
                    // One pig per direct child of PigRoot, each placed at that child's world
                    // position.
                    for (int i = 0; i < PigRoot.childCount; i++)
                        StartCoroutine(CreatePig(PigRoot.GetChild(i).transform.position));
                }
            }

            if (BlockerPrefabList.Count > 0 && ObstacleRoot != null && curIndex >= 0 && !isRespawn)
            {
                // Random.Range with int arguments excludes the upper bound, so the index runs from
                // 0 to Count-1.
                GameObject blocker = BlockerPrefabList[Random.Range(0, BlockerPrefabList.Count)];
                _Blocker = FlyAngryStore.Instance.MainPool.Spawn(blocker);
                _Blocker.transform.SetParent(ObstacleRoot);
                _Blocker.transform.localPosition = Vector3.zero;
            }

            // Runs after the spawns, so the checkpoint is decided on every rebuild, respawns
            // included.
            ProcessCheckpoint(curIndex);
        }

        /// <summary>
        /// Shows the checkpoint only when the segment's z is a multiple of 6000, or 1000 either
        /// side of one, and lies beyond the store's current checkpoint. Example: z 5000 passes
        /// because (5000 + 1000) % 6000 is 0, while z 3000 fails all three tests and hides it. The
        /// float tests are exact, so z must land on those values.
        /// </summary>
        private void ProcessCheckpoint(int index)
        {
            if (Checkpoint != null)
            {
                int range = 6000;
                if (transform.position.z % range == 0 || (transform.position.z + 1000) % range == 0 ||
                    (transform.position.z - 1000) % range == 0)
                {
                    // Segments at or behind the saved checkpoint hide theirs, so only checkpoints
                    // ahead of it are shown.
                    if(transform.position.z > FlyAngryStore.Instance.CurrentCheckpoint.z)
                    {
                        Checkpoint.gameObject.SetActive(true);
                        Checkpoint.Position = transform.position;
                        Debug.LogError("ACtivating checkpoint on  " + transform.position.z);
                    }
                    else
                        Checkpoint.gameObject.SetActive(false);
                }
                else
                    Checkpoint.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Yields one end-of-frame per child of StatueRoot without spawning anything; curIndex is
        /// not read.
        /// </summary>
        IEnumerator CreateBuilding(int curIndex)
        {

            for(int i = 0; i < StatueRoot.childCount; i++)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Spawns a pig one frame after the request. The parent is set with worldPositionStays
        /// false before the world position is assigned, so the pig ends at pos whatever BlockRoot's
        /// transform is. Adding it to _PigList lets the next ResizeStatues despawn it.
        /// </summary>
        IEnumerator CreatePig(Vector3 pos)
        {
            yield return new WaitForEndOfFrame();
            GameObject obj = FlyAngryStore.Instance.MainPool.Spawn(PigPrefab);
            PigChoppaControler pig = obj.GetComponent<PigChoppaControler>();
            pig.transform.SetParent(BlockRoot.transform, false);
            pig.transform.position = pos;
            pig.gameObject.SetActive(true);
            _PigList.Add(pig);
        }
    }
}
