/*
 * Runs one round of the fish game as a scene-wide singleton. It spawns target fish that roam
 * between weighted waypoints and NPC fish that loop along weighted splines, tracks which target
 * the player has engaged, and steps through the find and follow phases. Setup calls SetFishesTable
 * and SetLevelParameters before InitLevel, which rebuilds the target fish; SetNPC calls come after
 * InitLevel, because InitLevel clears the fish list. StartFind starts the roaming,
 * SetFishedEngaged records the chosen target, and StartFollow switches to following it.
 * EndFindPhase and EndGame send fish away and call back once their escapes finish, while waypoints
 * and splines are claimed and released through the busy flags and weights they share as
 * WeightedGamePoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Forge.Unity.IxraDor
{
    public class GameManager : MonoBehaviour
    {
        [Header("Waypoints")]
        [SerializeField]
        private WaypointsManager waypointsManager;

        /// <summary>
        /// Each spline holds at most one NPC at a time, because GetSpline marks the chosen one
        /// busy, so the length of this array caps the NPC count in SetLevelParameters.
        /// </summary>
        [Header("Splines")]
        [SerializeField]
        private NPCSpline[] splines;

        [Header("Prefabs")]
        [SerializeField]
        private Fish fishPrefab;

        [Header("Scene Main Actors")]
        [SerializeField]
        private Transform fishRoot;

        [SerializeField]
        private Player player;

        [SerializeField]
        private GameUI gameUI;

        [SerializeField]
        private GameObject ARPanel;

        [SerializeField]
        private MeshRenderer sphere;

        [SerializeField]
        private Material environmentMaterial;

        private FishesTable fishesTable;
        private LevelsTable.LevelParameters levelParameters;

        /// <summary>
        /// Per-scene copy of environmentMaterial made in Awake, so SetSphereOpacity changes only
        /// this sphere and never the shared material asset.
        /// </summary>
        private Material environmentMaterialInstance;

        public enum GameStatus
        {
            Menu,
            Game,
            Won,
            Lost
        }

        public enum GameMode
        {
            Story,
            Endless
        }

        public enum GameRenderingMode
        {
            Undefined = -1,
            AR,
            Normal,
            /// <summary>
            /// Alias with the same underlying value as AR, so SetGameRenderingMode treats it
            /// exactly like AR.
            /// </summary>
            ARCore = AR
        }

        private GameMode gameMode = GameMode.Endless;
        /// <summary>
        /// Assigned in Awake, so GetInstance returns null until this component has awoken, and a
        /// second GameManager waking later replaces it.
        /// </summary>
        private static GameManager instance = null;

        private List<Fish> fishesList;
        private Fish targetFish;
        private GameStatus gameStatus;
        public Action onFollowFinished;
        public Action<bool> onPauseChanged;

        /// <summary>
        /// Count of fish that EndFindPhase sent away; OnFindEnded compares findFishRetiredCount
        /// against it. findFishRetiredCount is reset only in ResetGame, so ResetGame must run
        /// before another find phase ends.
        /// </summary>
        private int numberOfRetiringFishes = 0;
        private int findFishRetiredCount = 0;

        private int numberOfNPCs = 0;
        private bool pause = false;

        private void Awake()
        {
            waypointsManager.InitWaypoints();

            // Every spline starts equally likely with base weight 1, and its working weight starts
            // at that base.
            foreach (NPCSpline spline in splines)
            {
                spline.weight = 1f;
                spline.currentWeight = spline.weight;
            }

            fishesList = new List<Fish>();
            instance = this;
            pause = false;
            // Instantiate copies the material, so later colour changes do not leak into the asset
            // used elsewhere.
            environmentMaterialInstance = Instantiate(environmentMaterial);
            sphere.material = environmentMaterialInstance;
            ARPanel.SetActive(false);
        }

        public void SetLevelParameters(LevelsTable.LevelParameters parameters)
        {
            this.levelParameters = parameters;
            // NPCs cannot outnumber splines. Example: maxNumberOfNPCs 8 with 5 splines gives 5;
            // with 3 requested and 5 splines it gives 3.
            numberOfNPCs = Mathf.RoundToInt(Mathf.Min(this.levelParameters.maxNumberOfNPCs, splines.Length));
        }

        public LevelsTable.LevelParameters GetLevelParameters()
        {
            return levelParameters;
        }

        public void InitLevel()
        {
            // Uses the level parameters and fish table, so SetLevelParameters and SetFishesTable
            // must already have been called.
            SetTarget(levelParameters.targetType);
        }

        private void SetTarget(FishesTable.FishType chosenTarget)
        {
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop runs. The loop relies on fishesList holding one entry per child of fishRoot, in
            // the same order, so each fish is unsubscribed from its waypoint callback before it
            // goes.
            for (int i = 0; i < fishRoot.childCount; i++)
            {
                fishesList[i].onWayPointReached -= OnWayPointReached;
                Destroy(fishRoot.GetChild(i).gameObject);
            }

            // Clearing the list also drops any NPC fish, which were destroyed above because they
            // sit under fishRoot too; this is why SetNPC must follow InitLevel.
            fishesList.Clear();
            player.ResetCollidingTarget();

            int fishTargetNumber = levelParameters.fishTargetNumber;
            FishesTable.FishData fishData = null;
            FishView fishView = null;

            // Takes the first table entry whose type matches and stops there, so a duplicate type
            // later in the table is ignored.
            foreach (var fishDataInstance in fishesTable.fishesList)
            {
                if (fishDataInstance.type == chosenTarget)
                {
                    fishData = fishDataInstance;
                    fishView = fishDataInstance.fishPrefab;
                    break;
                }
            }

            for (int i = 0; i < fishTargetNumber; i++)
            {
                Fish fish = Instantiate(fishPrefab);
                fish.transform.SetParent(fishRoot, false);

                var fishViewInstance = Instantiate(fishView);
                fishViewInstance.SetOwner(fish);
                fishViewInstance.transform.SetParent(fish.transform, false);

                fish.name = "Fish_Target_" + chosenTarget + "_" + (i + 1);

                Fish.WaypointConfiguration waypointConfiguration = new Fish.WaypointConfiguration();
                // No previous waypoint is passed, so only the busy, size and direction filters
                // apply. Each pick marks its waypoint busy, so the targets created in this loop
                // get distinct waypoints while free ones remain.
                waypointConfiguration.wayPoint = GetNewWayPoint(fishData.size, null);
                fish.Init(fishViewInstance, fishData, waypointConfiguration, Fish.BehaviourType.Target);
                fishesList.Add(fish);

                fish.onWayPointReached += OnWayPointReached;
            }
        }

        public void SetNPC(FishesTable.FishType chosenNPC)
        {
            FishesTable.FishData fishData = null;
            FishView fishView = null;

            foreach (var fishDataInstance in fishesTable.fishesList)
            {
                if (fishDataInstance.type == chosenNPC)
                {
                    fishData = fishDataInstance;
                    fishView = fishDataInstance.fishPrefab;
                    break;
                }
            }

            Fish fish = Instantiate(fishPrefab);
            fish.transform.SetParent(fishRoot, false);
            // The path follower is added at run time, so only NPC fish carry one and target fish
            // move by waypoints instead.
            fish.gameObject.AddComponent<MegaPathFollow>();

            MegaPathFollow followComponent = fish.GetComponent<MegaPathFollow>();
            followComponent.loopmode = MegaRepeatMode.Loop;
            followComponent.rot = true;
            followComponent.UseDistance = true;

            // GetSpline marks the returned spline busy, so the next NPC is placed on a different
            // spline.
            followComponent.target = GetSpline(fishData.size).GetSpline();
            followComponent.animate = false;

            var fishViewInstance = Instantiate(fishView);
            fishViewInstance.SetOwner(fish);
            fishViewInstance.transform.SetParent(fish.transform, false);

            // Numbering continues from the list count, which already includes the targets.
            // Example: with 3 targets the first NPC is named with suffix 3.
            fish.name = "Fish_NPC_" + chosenNPC + "_" + fishesList.Count;
            fish.Init(fishViewInstance, fishData, null, Fish.BehaviourType.NPC);
            fishesList.Add(fish);
        }

        public void ResetGame()
        {
            foreach (Fish fish in fishesList)
            {
                fish.Reset();

                // Undoes StartFollow, which disabled the colliders of every target other than the
                // engaged one; the engaged fish kept its collider and is skipped here.
                if (fish.GetBehaviourType() == Fish.BehaviourType.Target && fish != targetFish)
                {
                    fish.GetView().EnableCollider();
                }
            }

            // Unsubscribes the handler added in StartFollow, so a later follow does not call
            // OnFollowFinished twice.
            if (targetFish != null)
            {
                targetFish.onFollowFinished -= OnFollowFinished;
            }

            findFishRetiredCount = 0;
            targetFish = null;
        }

        public void StartFind()
        {
            foreach (Fish fish in fishesList)
            {
                fish.StartFind();
            }

            // Marks the round as in play only after every fish has started its find behaviour.
            gameStatus = GameStatus.Game;
        }

        public void StartFollow()
        {
            foreach (Fish fish in fishesList)
            {
                // Turns off the colliders of the other target fish while one is followed;
                // ResetGame turns them back on.
                if (fish.GetBehaviourType() == Fish.BehaviourType.Target && fish != targetFish)
                {
                    fish.GetView().DisableCollider();
                }
            }

            // Needs targetFish set through SetFishedEngaged first. The subscription is removed
            // again in ResetGame.
            targetFish.StartFollow();
            targetFish.onFollowFinished += OnFollowFinished;
        }

        private void OnWayPointReached(FishesTable.FishSizeMask fishSize, Fish.WaypointConfiguration configuration)
        {
            // The next waypoint is chosen before the current one is released, so the current one
            // is still busy and cannot be handed straight back to the same fish.
            Waypoint newWaypoint = GetNewWayPoint(fishSize, configuration.wayPoint);
            configuration.wayPoint.busy = false;
            configuration.wayPoint = newWaypoint;
        }

        private Waypoint GetNewWayPoint(FishesTable.FishSizeMask fishSize, Waypoint previousWaypoint)
        {
            return waypointsManager.GetNewWayPoint(fishSize, player.transform, previousWaypoint);
        }

        /// <summary>
        /// Picks a free spline that accepts the size mask by weighted random choice, using the same
        /// three passes as WaypointsManager.GetNewWayPoint but without its direction filters.
        /// </summary>
        private NPCSpline GetSpline(FishesTable.FishSizeMask fishSize)
        {
            NPCSpline result = null;
            float totalWeight = 0f;

            // Zeroes the working weight of busy splines and of splines whose accepted size mask
            // shares no bit with fishSize. Splines already at zero are left as they are.
            foreach (NPCSpline spline in splines)
            {
                if (spline.currentWeight != 0f)
                {
                    if (spline.busy)
                    {
                        spline.currentWeight = 0f;
                    }
                    else if ((spline.acceptedFishSize & fishSize) == 0)
                    {
                        spline.currentWeight = 0f;
                    }
                }
            }

            foreach (NPCSpline spline in splines)
            {
                totalWeight += spline.currentWeight;
            }

            // Draws a point in the summed weight. Example: working weights 1, 0, 1 sum to 2; a
            // draw of 1.5 gives running totals 1, 1, 2, and only the third reaches 1.5, so the
            // third spline is chosen.
            var random = Random.Range(Mathf.Epsilon, totalWeight);
            totalWeight = 0f;

            foreach (NPCSpline spline in splines)
            {
                totalWeight += spline.currentWeight;

                // Only the first spline whose running total reaches the draw is taken. Every other
                // spline, including ones zeroed above, gets its working weight restored to its
                // base for the next call.
                if (null == result && totalWeight >= random)
                {
                    spline.busy = true;
                    result = spline;
                }
                else
                {
                    spline.currentWeight = spline.weight;
                }
            }

            return result;
        }

        public Player GetPlayer()
        {
            return player;
        }

        /// <summary>
        /// Stores the fish the player has locked onto; IsFishEngaged, IsOtherTargetEngaged,
        /// StartFollow and EndGame all read it.
        /// </summary>
        public void SetFishedEngaged(Fish fish)
        {
            targetFish = fish;
        }

        public bool IsFishEngaged(Fish fish)
        {
            return targetFish == fish;
        }

        /// <summary>
        /// True only when some fish is engaged and it is not the one passed in, so with nothing
        /// engaged every fish gets false.
        /// </summary>
        public bool IsOtherTargetEngaged(Fish fish)
        {
            return targetFish != null && targetFish != fish;
        }

        public void SetStatus(GameStatus gameStatus)
        {
            this.gameStatus = gameStatus;
        }

        public GameStatus GetStatus()
        {
            return gameStatus;
        }

        public GameMode GetGameMode()
        {
            return gameMode;
        }

        public GameUI GetUI()
        {
            return gameUI;
        }

        public static GameManager GetInstance()
        {
            return instance;
        }

        public void EndGame(Action onGameEnded)
        {
            // Needs an engaged target, set through SetFishedEngaged; onGameEnded is handed to that
            // fish's escape.
            targetFish.Escape(onGameEnded);
        }

        public void EndFindPhase(Action onFindPhaseEnded)
        {
            // Counts how many fish must report back before onFindPhaseEnded runs.
            numberOfRetiringFishes = 0;

            foreach (Fish fish in fishesList)
            {
                if (fish != targetFish)
                {
                    // Idle fish and the engaged target stay put and are not counted.
                    if (!fish.IsInIdle())
                    {
                        numberOfRetiringFishes++;
                        // Each escaping fish reports through OnFindEnded. Example: with 3 fish
                        // sent away, the callback fires on the third report.
                        fish.EscapeFromFinding(
                            () => {OnFindEnded(onFindPhaseEnded);});
                    }
                }
            }

            // When no fish had to leave, nothing would ever report back, so the callback runs at
            // once.
            if (numberOfRetiringFishes == 0)
            {
                onFindPhaseEnded();
            }
        }

        public void SetGameRenderingMode(GameRenderingMode gameRenderingMode)
        {
            ARPanel.SetActive(gameRenderingMode == GameRenderingMode.AR);
            // In AR the camera clears only depth, which keeps the colour already drawn beneath the
            // scene; otherwise it clears to a solid colour.
            player.GetCamera().clearFlags = gameRenderingMode == GameRenderingMode.AR ? CameraClearFlags.Depth : CameraClearFlags.SolidColor;
        }

        public void SetSphereOpacity(float opacity)
        {
            Color color = environmentMaterialInstance.color;
            color.a = opacity;
            environmentMaterialInstance.color = color;
        }

        public void SetGameMode(GameMode gameMode)
        {
            this.gameMode = gameMode;
        }

        public List<Fish> GetFishesList()
        {
            return fishesList;
        }

        /// <summary>
        /// Relays the engaged fish's follow completion to whoever subscribed on this manager.
        /// </summary>
        private void OnFollowFinished()
        {
            if (onFollowFinished != null)
            {
                onFollowFinished();
            }
        }

        public void SetFishesTable(FishesTable fishesTable)
        {
            this.fishesTable = fishesTable;
        }

        private void OnFindEnded(Action onFindPhaseEnded)
        {
            findFishRetiredCount++;

            // The callback fires only on the report that brings the retired count up to the number
            // sent away.
            if (findFishRetiredCount == numberOfRetiringFishes && onFindPhaseEnded != null)
            {
                onFindPhaseEnded();
            }
        }

        public int GetNumberOfNPCs()
        {
            return numberOfNPCs;
        }

        public Transform GetTargetFishTransform()
        {
            return targetFish.transform;
        }

        public void SetPauseEnabled(bool value)
        {
            // Acts only on a real change, so repeating the current value notifies no fish and does
            // not raise onPauseChanged.
            if (this.pause != value)
            {
                foreach (Fish fish in fishesList)
                {
                    fish.SetPauseEnabled(value);
                }

                player.SetPauseEnabled(value);

                this.pause = value;

                if (onPauseChanged != null)
                {
                    onPauseChanged(this.pause);
                }
            }
        }

        public void SetCameraParameters(MoveCamera.MovementType movementType, float maxXRotation)
        {
            MoveCamera camera = player.GetCamera().GetComponent<MoveCamera>();
            // The camera may settle on a movement type other than the one requested, and the UI
            // tutorial uses the type it settled on.
            var finalMovementType = camera.SetMovementType(movementType);
            camera.SetMaxXRotation(maxXRotation);
            gameUI.SetARTutorialType(finalMovementType);
        }
    }
}
