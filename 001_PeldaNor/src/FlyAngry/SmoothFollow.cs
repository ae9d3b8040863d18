using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Makes a smooth camera follow towards a specified objet
    /// </summary>
    public class SmoothFollow : MonoBehaviour {

        // The target we are following
        [SerializeField]
        private Transform _Target;
        // The distance in the x-z plane to the target
        [SerializeField]
        private float distance = 10.0f;
        // the height we want the camera to be above the target
        [SerializeField]
        private float height = 5.0f;
        public float TargetHeightDiff;
        [SerializeField]
        private float rotationDamping;
        [SerializeField]
        private float heightDamping;
        public Vector3 _Position;
        public float _SpeedScale = 1f;
        private bool _VerticalLock;
        private float _GrowingSpeed;
        public float MaxSpeed;
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        // Use this for initialization
        void Start () {
            _Position = new Vector3();
        }

        public void SetTarget(Transform target)
        {
            this._Target = target;
            _SpeedScale = 1f;
        }

        public void ToggleVerticalLock(bool value)
        {
            _VerticalLock = value;
            _GrowingSpeed = 0.5f;
        }

        void FixedUpdate () {
            if (!_Target) return;

            // Off-screen the step factors are multiplied by 100 so the camera catches up almost at
            // once.
            int seconds = 1;
            Vector3 tmp = Camera.main.WorldToViewportPoint(this._Target.position);
            var inScreen = tmp.z > 0f && tmp.x > 0f && tmp.x < 1f &&
    tmp.y > 0f && tmp.y < 1f;//use this to skip some calculations if the object isn't onscreen
            if (!inScreen)
                seconds = 100;
            // Calculate the current rotation angles
            var wantedRotationAngle = transform.eulerAngles.y;
            var currentRotationAngle = Mathf.LerpAngle(transform.eulerAngles.y, wantedRotationAngle, rotationDamping * Time.fixedDeltaTime* seconds);

            // Set the position of the camera on the x-z plane to:
            // distance meters behind the target
            _Position = this._Target.transform.position;
            // The offset is along world forward, not the target's facing, so the camera stays on
            // the same side whatever the target's rotation.
            _Position -= Vector3.forward*distance;
            _Position.y += height;
            // Grows by ×(1 + 2·dt) per step, about 4% at dt 0.02, up to MaxSpeed. SetTarget resets
            // it to 1.
            if (_SpeedScale<MaxSpeed)
            {
                _SpeedScale += Time.fixedDeltaTime*_SpeedScale*2;
            }
            if (_SpeedScale > MaxSpeed)
            {
                _SpeedScale = MaxSpeed;
            }

            // Lerp factor = dt·speed·2·seconds, e.g. 0.02·1·2 = 0.04. Off-screen that is 4, and
            // since Lerp clamps it to 1 the camera snaps to the goal.
            transform.position = Vector3.Lerp(this.transform.position, _Position, Time.fixedDeltaTime * _SpeedScale*2*seconds);

            var target = this._Target.position;
            // The look target sits at the camera's own height plus TargetHeightDiff, so the pitch
            // depends only on that difference and the horizontal gap.
            target.y = this.transform.position.y + TargetHeightDiff;
            this.transform.LookAt(target);
        }
    }
}
