/*
 * Moves the camera in one of three modes chosen by movementType: gyroscope attitude, drag panning
 * by touch or left mouse, or right-drag rotation and middle-drag height. Reset captures the start
 * rotation, a height range around the start position and the pan threshold, and runs on Awake and
 * on every mode change. Start marks the component initialized and enables the gyroscope, falling
 * back to Panning when the device has none. Update does nothing while paused and otherwise runs
 * the branch for the current mode.
 */
using DG.Tweening;

using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class MoveCamera : MonoBehaviour
    {
        #region Editor Fields

        [SerializeField]
        private float turnSpeed;

        [SerializeField]
        private float dragSpeed;

        private Vector3 dragOrigin;
        private bool isDragging;
        private bool isRotating;

        #region Height Settings

        [Header("Height Settings")]

        [SerializeField]
        private float height_Offset;

        private float max_height;

        private float min_height;

        private float z_offset;

        #endregion

        #region Rotation Settings

        [Header("Rotation Settings")]

        [SerializeField]
        private float max_angle;

        [SerializeField]
        private float min_angle;

        /// <summary>
        /// Scanner shares Gyro's value 0, so the two act the same everywhere.
        /// </summary>
        public enum MovementType
        {
            Gyro = 0,
            Panning,
            RotationByDistance,
            Scanner = Gyro,
        }

        [Header("UseGyro")]
        [SerializeField]
        private MovementType movementType;

        #endregion

        #endregion

        #region Panning
        /// <summary>
        /// Rotation captured by Reset and restored by ResetCameraPosition.
        /// </summary>
        public Quaternion originalRotation;

        private Camera attachedCamera;
        private Gyroscope gyro;
        /// <summary>
        /// The camera's parent; gyro mode gives it a fixed rotation while the attitude drives the
        /// camera's local rotation.
        /// </summary>
        private GameObject cameraContainer;
        private Quaternion rot;

        private bool pause;

        //------panning------

        const float MOVE_THRESHOLD_PERCENTAGE = 0.01f;

        Vector3 firstpoint;
        Vector3 secondpoint;
        float xAngle;
        float yAngle;

        float xAngTemp;//to temporarily store the previous position
        float yAngTemp;

        bool isMouseDown;
       
        /// <summary>
        /// One percent of screen width in pixels, e.g. 19.2 on a 1920-wide screen; shorter drags do
        /// not rotate.
        /// </summary>
        float mouseMoveTreshold;

        /// <summary>
        /// False until Start, so a gyro request made earlier through SetMovementType is left to
        /// Start.
        /// </summary>
        bool isInitialized = false;
        #endregion

        private void Awake()
        {
            Reset();
        }

        private void Start()
        {
            isInitialized = true;

            if (MovementType.Gyro == movementType)
            {
                TryToEnableGyro();
            }
        }

        private void TryToEnableGyro()
        {
            if (false == EnableGyro())
            {
                movementType = MovementType.Panning;
            }
        }

        /// <summary>
        /// Height limits are centered on the starting height: y 2 with height_Offset 1 gives 1.5 to
        /// 2.5. The camera needs a parent, since its parent object is taken as cameraContainer.
        /// </summary>
        private void Reset()
        {
            originalRotation = transform.rotation;

            max_height = transform.localPosition.y + height_Offset / 2;

            min_height = transform.localPosition.y - height_Offset / 2;

            z_offset = transform.localPosition.z;

            attachedCamera = GetComponent<Camera>();

            pause = false;

            #region panning init

            firstpoint = Vector3.zero;
            secondpoint = Vector3.zero;
            xAngle = 0f;
            yAngle = 180f;
            xAngTemp = 0f;
            yAngTemp = 0f;
            isMouseDown = false;

            mouseMoveTreshold = Screen.width * MOVE_THRESHOLD_PERCENTAGE;

            if (null == cameraContainer)
            {
                cameraContainer = transform.parent.gameObject;
            }

            #endregion
        }

        /// <summary>
        /// Returns the type in effect, which is Panning if Gyro was asked for after Start on a
        /// device without a gyroscope.
        /// </summary>
        public MovementType SetMovementType(MovementType type)
        {
            if (movementType != type)
            {
                movementType = type;
                Reset();

                if (isInitialized && MovementType.Gyro == movementType)
                {
                    TryToEnableGyro();
                }
            }
            return movementType;
        }

        public void SetMaxXRotation(float maxXRotation)
        {
            max_angle = maxXRotation;
            min_angle = -maxXRotation;
        }

        /// <summary>
        /// Returns false and changes nothing when the device has no gyroscope. rot is a 180 degree
        /// turn about z, applied after the attitude each frame.
        /// </summary>
        private bool EnableGyro()
        {
            if (SystemInfo.supportsGyroscope)
            {
                gyro = Input.gyro;
                gyro.enabled = true;
                cameraContainer.transform.rotation = Quaternion.Euler(90f, 135f, 0f);
                rot = new Quaternion(0, 0, 1, 0);
                return true;
            }
            return false;
        }

        public void ResetCameraPosition()
        {
            transform.rotation = originalRotation;
        }

        private void Update()
        {
            if (pause)
            {
                return;
            }

            if (movementType == MovementType.Gyro)
            {
                transform.localRotation = gyro.attitude * rot;
                return;
            }

            if (movementType == MovementType.Panning)
            {
                // Touch and mouse are both read in the same frame, each feeding the shared pan
                // handlers.
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Began)
                        OnMouseDown(Input.GetTouch(0).position);
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                        OnMouseMove(Input.GetTouch(0).position);
                    if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                        OnMouseUp();
                }

                if (Input.GetMouseButtonDown(0) && !isMouseDown)
                {
                    OnMouseDown(Input.mousePosition);
                    isMouseDown = true;
                }

                if (isMouseDown)
                    OnMouseMove(Input.mousePosition);

                if (Input.GetMouseButtonUp(0))
                {
                    OnMouseUp();
                    isMouseDown = false;
                }
                return;
            }

            // Presses that start over a UI element are ignored, and each action ends as soon as
            // its button is released.
            if (UnityEngine.EventSystems.EventSystem.current != null && movementType == MovementType.RotationByDistance)
            {
                if (Input.GetMouseButtonDown(1) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    dragOrigin = Input.mousePosition;
                    isRotating = true;
                }

                if (Input.GetMouseButtonDown(2) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    dragOrigin = Input.mousePosition;
                    isDragging = true;
                }

                if (!Input.GetMouseButton(1))
                    isRotating = false;

                if (!Input.GetMouseButton(2))
                    isDragging = false;

                if (isRotating)
                {
                    // The offset is measured from the press point, not the last frame, so holding
                    // the mouse away from it keeps rotating at a rate set by that distance.
                    Vector3 pos = attachedCamera.ScreenToViewportPoint(Input.mousePosition - dragOrigin);

                    transform.RotateAround(transform.position, transform.right, -pos.y * turnSpeed);
                    transform.RotateAround(transform.position, Vector3.up, pos.x * turnSpeed);

                    // Euler x comes back in 0..360; values above 180 are mapped to negatives for
                    // clamping and then back: 350 becomes -10, stays -10 with min_angle -30, and
                    // is written back as 350.
                    float xClampValue = transform.localRotation.eulerAngles.x;

                    xClampValue = xClampValue > 180.0f ? xClampValue - 360.0f : xClampValue;
                    xClampValue = Mathf.Clamp(xClampValue, min_angle, max_angle);

                    if (xClampValue < 0.0f)
                    {
                        xClampValue = 360.0f + xClampValue;
                    }
                    else if (xClampValue > 360.0f)
                    {
                        xClampValue -= 360.0f;
                    }

                    Vector3 pos2 = transform.localRotation.eulerAngles;
                    pos2.x = xClampValue;
                    transform.localRotation = Quaternion.Euler(pos2);
                }

                if (isDragging)
                {
                    Vector3 pos = attachedCamera.ScreenToViewportPoint(Input.mousePosition - dragOrigin);
                    Vector3 move = new Vector3(0, pos.y * dragSpeed, 0);

                    transform.Translate(move, Space.World);

                    // Clamping z between z_offset and itself pins it to the starting z, so only
                    // the height changes.
                    Vector3 tempPos = transform.localPosition;
                    tempPos.y = Mathf.Clamp(tempPos.y, min_height, max_height);
                    tempPos.z = Mathf.Clamp(tempPos.z, z_offset, z_offset);
                    transform.localPosition = tempPos;
                }
            }
        }

        public void SetPauseEnabled(bool value)
        {
            pause = value;
        }

        #region Panning function

        void OnMouseDown(Vector3 point)
        {
            firstpoint = point;
            xAngTemp = xAngle;
            yAngTemp = yAngle;
        }

        /// <summary>
        /// A full-screen vertical drag changes yAngle by 90 degrees and a full-width horizontal
        /// drag changes xAngle by 180. On a 1080-high screen, dragging up 540 px from 180 gives
        /// 135, which clamps to 150 with min_angle -30, so the pitch becomes 30.
        /// </summary>
        void OnMouseMove(Vector3 point)
        {
            secondpoint = point;
            if (Vector3.Distance(firstpoint, secondpoint) > mouseMoveTreshold)
            {
                yAngle = yAngTemp - (secondpoint.y - firstpoint.y) * 90f / Screen.height;
                 
                //check positive
                if (yAngle < 0f)
                    yAngle += 360f;

                //check for 360+ angles
                if (yAngle > 360f)
                    yAngle -= 360f;

                //if we need to change direction on X axis
                if (yAngle > 90f && yAngle < 270f)
                    xAngle = xAngTemp - (secondpoint.x - firstpoint.x) * 180f / Screen.width;
                else
                    xAngle = xAngTemp + (secondpoint.x - firstpoint.x) * 180f / Screen.width;

                //check positive
                if (xAngle < 0f)
                    xAngle += 360f;

                //check for 360+ angles
                if (xAngle > 360f)
                    xAngle -= 360f;

                //limitations for Y angles
                yAngle = Mathf.Clamp(yAngle, 180 + min_angle, 180 + max_angle);
                
                // yAngle 180 gives zero pitch; the horizontal direction above is reversed while
                // the unclamped yAngle lies between 90 and 270.
                transform.rotation = Quaternion.Euler(180 - yAngle, xAngle, 0);
            }
        }

        void OnMouseUp()
        {
        }

        #endregion
    }
}
