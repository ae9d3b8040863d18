/*
 * Exposes inspector-tuned values through read-only getter methods. The fields are private and
 * serialized, so they change only in the asset. The four easing getters each sample an
 * AnimationCurve at the given percentage.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Tuning asset: camera, save name, stars, NPC spoilers and the easing curves.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/GeneralSettings")]
    public class GeneralSettings : ScriptableObject
    {
        [Header("Camera")]
        [SerializeField] private MoveCamera.MovementType cameraMovementType = MoveCamera.MovementType.Gyro;
        [SerializeField] private float cameraMaxXRotation = 60f;
        [SerializeField] private float environmentOpacity = 1f;

        [Header("Save")]
        [SerializeField] private string saveGameName = "SaveGame";

        [Header("Stars")]
        [SerializeField] private float starsMagnitude = 1f;

        [Header("NPC")]
        [SerializeField] private float npcWeightDivCoefficient = 2f;
        [SerializeField] private float npcSpeedCoefficient = 1f;
        [SerializeField] private float npcSpoilShotMinTime = 1f;
        [SerializeField] private float npcSpoilMinAnimationTimeScale = 0.5f;
        [SerializeField] private float npcSpoilShotOffsetMul = 1f;

        [Header("Easing")]
        [SerializeField] private AnimationCurve easeIn = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 2f));
        [SerializeField] private AnimationCurve easeOut = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f));
        /// <summary>
        /// easeInOut and spoilMovement use keyframes with zero tangents at both ends, so each curve
        /// starts and ends flat and forms an S shape from 0 to 1 until it is edited.
        /// </summary>
        [SerializeField] private AnimationCurve easeInOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        [SerializeField] private AnimationCurve spoilMovement = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        public MoveCamera.MovementType GetCameraMovementType() => cameraMovementType;
        public string GetSaveGameName() => saveGameName;
        public float GetStarsMagnitude() => starsMagnitude;
        public float GetEnvironmentOpacity() => environmentOpacity;
        public float GetCameraMaxXRotation() => cameraMaxXRotation;
        public float GetNPCWeightDivCoefficient() => npcWeightDivCoefficient;
        public float GetNPCSpeedCoefficient() => npcSpeedCoefficient;
        public float GetNPCSpoilShotMinTime() => npcSpoilShotMinTime;
        public float GetNPCSpoilMinAnimationTimeScale() => npcSpoilMinAnimationTimeScale;
        public float GetNPCSpoilShotOffsetMul() => npcSpoilShotOffsetMul;

        /// <summary>
        /// The percentage is expected in 0..1, the span covered by each curve's keys, and no
        /// clamping is done here.
        /// </summary>
        public float GetEaseInCurrentValue(float percentage) => easeIn.Evaluate(percentage);
        public float GetEaseOutCurrentValue(float percentage) => easeOut.Evaluate(percentage);
        public float GetEaseInOutCurrentValue(float percentage) => easeInOut.Evaluate(percentage);
        public float GetSpoilMovementValue(float percentage) => spoilMovement.Evaluate(percentage);
    }
}
