/*
 * Asset holding per-difficulty tuning curves and the story level list. CreateLevel samples every
 * curve at the given difficulty level and packs the results, plus the target fish type, into a new
 * LevelParameters. It rounds the fish count and turns the compass-or-sonar curve into a radar
 * type. RegisterToManager hands each story level's lockable record to the save system, so those
 * records are saved and loaded with the rest of the save data.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Makes the table creatable as an asset from the Data/LevelsTable menu entry.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/LevelsTable")]
    public class LevelsTable : ScriptableObject, ISaveLoadRoot
    {
        #region Parameters

        [Header("Level general parameters")]
        public int maxLevel = 10;

        /// <summary>
        /// Every curve maps difficulty level on its x axis to a value; a straight curve from 2 at
        /// level 0 to 8 at level 10 gives 5 at level 5.
        /// </summary>
        [SerializeField]
        private AnimationCurve maxNumberOfNPCs;

        [Header("General Gameplay parameters")]
        #region Common General Parameters

        #region Finding Phase

        [Header("FindingPhase")]
        [SerializeField]
        private AnimationCurve engagementTime;

        [SerializeField]
        private AnimationCurve engagementUnloadSpeed;

        [SerializeField]
        private AnimationCurve fishTargetNumber;

        /// <summary>
        /// Read as a switch: the sample is rounded and only 0 selects the sonar.
        /// </summary>
        [SerializeField]
        private AnimationCurve compassOrSonar;

        [SerializeField]
        private AnimationCurve sonarSpeed;

        [SerializeField]
        private AnimationCurve sonarPointVisibilityPercentage;

        #endregion

        #region Follow Phase

        [Header("FollowPhase")]
        [SerializeField]
        private AnimationCurve cameraCooldownTime;

        #endregion

        #endregion

        #region Fish modificator parameters

        [Header("Fish modificator parameters")]

        #region Finding Phase

        [Header("FindingPhase")]
        [SerializeField]
        private AnimationCurve spawnTimeMultiplier;

        [SerializeField]
        private AnimationCurve floatTimeMultiplier;

        [SerializeField]
        private AnimationCurve rotationMultiplier;

        #endregion

        #region Follow Phase

        [Header("Follow Phase", order = 2)]
        [SerializeField]
        private AnimationCurve rotationSpeedMultiplier;

        [SerializeField]
        private AnimationCurve speedMultiplier;

        [SerializeField]
        private AnimationCurve numberOfRightPoseMultiplier;

        [SerializeField]
        private AnimationCurve waitPoseTimeMultiplier;

        [SerializeField]
        private AnimationCurve rightPoseTimeMultiplier;

        [SerializeField]
        private AnimationCurve maxNumberOfWaypointsMultiplier;

        #endregion

        #endregion

        #region NPC Parameters

        [Header("NPC Parameters")]
        [SerializeField]
        private AnimationCurve spoilProbabilityPercentagePerPose;

        [SerializeField]
        private AnimationCurve spoilSafeTimePercentage;

        #endregion

        #region Stars revenue

        [Header("Stars Revenue")]
        [SerializeField]
        private AnimationCurve starsRevenueMultiplier;

        #endregion

        #endregion

        #region Levels

        /// <summary>
        /// Class used to save lockable object state in the level table
        /// </summary>
        [System.Serializable]
        public class Level
        {
            /// <summary>
            /// Passed to the save system, so its unlocked and alreadySeen flags persist per level.
            /// </summary>
            public LockableObject lockableObject;
            public FishesTable.FishType targetType;
            public int difficultyLevel;
        }

        #endregion

        /// <summary>
        /// Plain result of CreateLevel; nothing clamps the sampled values, so whatever the curves
        /// hold passes through.
        /// </summary>
        public class LevelParameters
        {
            public FishesTable.FishType targetType;

            public float maxNumberOfNPCs;
            public float engagementTime;
            public float engagementUnloadSpeed;
            public float cameraCooldownTime;
            /// <summary>
            /// An int because CreateLevel rounds the sampled value.
            /// </summary>
            public int fishTargetNumber;

            public GameUI.RadarType radarType;
            public float sonarSpeed;
            public float sonarPointVisibilityPercentage;

            public float spawnTimeMultiplier;
            public float floatTimeMultiplier;
            public float rotationMultiplier;
            public float rotationSpeedMultiplier;
            public float speedMultiplier;
            public float numberOfRightPoseMultiplier;
            public float waitPoseTimeMultiplier;
            public float rightPoseTimeMultiplier;
            public float maxNumberOfWaypointsMultiplier;            

            public float spoilProbabilityPercentagePerPose;
            public float spoilSafeTimePercentage;

            public float starsRevenueMultiplier;
        }

        /// <summary>
        /// Story levels, each pairing a lockable save record with a target fish type and a
        /// difficulty.
        /// </summary>
        [Header("Story Level Parameters")]        
        public Level[] levels;

        public LevelsTable()
        {
        }
        /// <summary>
        /// difficultyLevel converts to float for Evaluate, so a level past the last key is still
        /// sampled, with the curve's wrap mode deciding the value.
        /// </summary>
        public LevelParameters CreateLevel(int difficultyLevel, FishesTable.FishType targetType)
        {

            // Mathf.RoundToInt sends halves to the even integer: a compassOrSonar sample of 0.4 or
            // 0.5 gives Sonar, while 0.6 or 1.5 gives Compass; a fishTargetNumber sample of 2.5
            // becomes 2. All other values are stored unrounded, in a new object on each call.
            LevelParameters leveParameters = new LevelParameters
            {
                maxNumberOfNPCs = maxNumberOfNPCs.Evaluate(difficultyLevel),
                engagementTime = engagementTime.Evaluate(difficultyLevel),
                engagementUnloadSpeed = engagementUnloadSpeed.Evaluate(difficultyLevel),
                fishTargetNumber = Mathf.RoundToInt(fishTargetNumber.Evaluate(difficultyLevel)),
                radarType = (Mathf.RoundToInt(compassOrSonar.Evaluate(difficultyLevel)) == 0) ? GameUI.RadarType.Sonar : GameUI.RadarType.Compass ,
                sonarSpeed = sonarSpeed.Evaluate(difficultyLevel),
                sonarPointVisibilityPercentage = sonarPointVisibilityPercentage.Evaluate(difficultyLevel),
                cameraCooldownTime = cameraCooldownTime.Evaluate(difficultyLevel),
                spawnTimeMultiplier = spawnTimeMultiplier.Evaluate(difficultyLevel),
                floatTimeMultiplier = floatTimeMultiplier.Evaluate(difficultyLevel),
                rotationMultiplier = rotationMultiplier.Evaluate(difficultyLevel),
                rotationSpeedMultiplier = rotationSpeedMultiplier.Evaluate(difficultyLevel),
                speedMultiplier = speedMultiplier.Evaluate(difficultyLevel),
                numberOfRightPoseMultiplier = numberOfRightPoseMultiplier.Evaluate(difficultyLevel),
                waitPoseTimeMultiplier = waitPoseTimeMultiplier.Evaluate(difficultyLevel),
                rightPoseTimeMultiplier = rightPoseTimeMultiplier.Evaluate(difficultyLevel),
                maxNumberOfWaypointsMultiplier = maxNumberOfWaypointsMultiplier.Evaluate(difficultyLevel),
                spoilProbabilityPercentagePerPose = spoilProbabilityPercentagePerPose.Evaluate(difficultyLevel),
                spoilSafeTimePercentage = spoilSafeTimePercentage.Evaluate(difficultyLevel),
                starsRevenueMultiplier = starsRevenueMultiplier.Evaluate(difficultyLevel),
                targetType = targetType
            };

            return leveParameters;
        }

        #region ISaveLoadRoot

        /// <summary>
        /// Hands each level's record to the callback in array order; a null callback or an empty
        /// levels array registers nothing.
        /// </summary>
        public void RegisterToManager(System.Action<SaveLoadData> onSaveLoadDataRegistered)
        {
            if (onSaveLoadDataRegistered != null)
            {
                foreach (Level level in levels)
                {
                    // The record itself is passed, so the save system later reads and fills the
                    // same instance this array holds.
                    onSaveLoadDataRegistered(level.lockableObject);
                }
            }
        }

        #endregion
    }
}
