/*
 * Drives the game camera through several view modes (a fixed team shot, a slingshot pose,
 * following a target through SmoothFollow, and a crash close-up), and runs slow-motion tint, blur
 * and fade effects. Each movement runs as a coroutine. `_Mode` is shared state that the slingshot
 * and crash coroutines check on every frame, so changing the mode ends them at their next step.
 * `crRep` holds the running `Repos` coroutine so that `Reposition`, `TrackObject` and `Reset` can
 * stop it before the camera is moved another way. The crash path chains `MoveCamera` into `DoFade`
 * and then dispatches `ProcessCrash`, so `FadeImage` must be assigned before a crash.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using FluxUnity;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace FlyAngry
{
    public class CameraHandler : MonoBehaviour
    {
	    /// <summary>
	    /// Coroutines compare `_Mode` against these values to decide whether to keep running.
	    /// </summary>
	    private enum CameraViewMode
	    {
		    None,
		    TeamMode,
			SlingshotMode,
		    FollowMode,
		    CrashMode,
		    ResultMode
	    }

        private FlyAngryStore _Store;
        public Transform _CurrentTarget;
        /// <summary>
        /// Captured once in `Start` and restored by `Reset`.
        /// </summary>
        private Vector3 _StartPosition;
        public SmoothFollow _Follower;
	    private CameraViewMode _Mode;
	    /// <summary>
	    /// Created on the first crash as a child of the camera, then reused to work out the crash
	    /// viewpoint.
	    /// </summary>
	    private GameObject _Helper;
	    /// <summary>
	    /// Non-null while `DeBlurOverTime` runs; `ActivateBlur` uses it to ignore repeat requests.
	    /// </summary>
	    private Coroutine _BlurCR;
 
        public Image FadeImage;
        public Animator BlurAnimator;
        public ParticleSystem CheckpointFlagPS;

        public float DistanceToTarget = 5f;
        public float Speed = 5f;
        public float VerticalOffset = 1f;
        public ColorCorrectionLookup SlomoCorrection;

        /// <summary>
        /// Handle of the running `Repos` coroutine, or null when none is running.
        /// </summary>
        Coroutine crRep;
        /// <summary>
        /// True while a gradual slingshot move is in progress; `SetModeSlingshot` returns early
        /// while it is set.
        /// </summary>
        bool _CamReseting;

        /// <summary>
        /// `FadeImage` starts hidden so that it only appears during `DoFade`.
        /// </summary>
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance;
            _StartPosition = transform.position;
            _Follower = GetComponent<SmoothFollow>();
            SetBlur(0f);

            if (FadeImage != null)
            {
                FadeImage.gameObject.SetActive(false);
            }
        }

		/// <summary>
		/// Snaps straight to the pose of `camPos` without stopping any coroutine that is moving the
		/// camera.
		/// </summary>
		public void SetTeamMode(Transform camPos) {
			_Mode = CameraViewMode.TeamMode;
			transform.position = camPos.position;
			transform.rotation = camPos.rotation;
        }

	    /// <summary>
	    /// The previous `Repos` is stopped first so that two coroutines never steer toward
	    /// different targets, and the follower is detached before the new move starts.
	    /// </summary>
	    public void Reposition(Vector3 pos, Vector3 dir, float dist)
	    {
	        if (crRep != null)
	        {
	            StopCoroutine(crRep);
				crRep = null;
	        }

	        _Follower.SetTarget(null);
	        crRep = StartCoroutine(Repos(pos, dir, dist));
	    }

	    IEnumerator Repos(Vector3 pos, Vector3 dir, float dist)
	    {
		    // Stands `dist` units behind `pos` along `dir` at the current height: `pos` (0,0,10),
		    // `dir` (0,0,1) and `dist` 4 give (0, y, 6).
		    var targetPos = pos + (dir * -dist);
		    targetPos.y = transform.position.y;

		    // The loop ends only on arrival. `MoveTowards` steps at most `Speed` units per frame,
		    // not scaled by time, so with `Speed` 5 a 12-unit gap takes three frames.
		    while (transform.position != targetPos)
		    {
				yield return new WaitForEndOfFrame();
				transform.position = Vector3.MoveTowards(transform.position, targetPos, Speed);
				transform.LookAt(pos);
		    }

			crRep = null;
	    }

        /// <summary>
        /// A null target detaches the follower without changing `_Mode`; a real target switches to
        /// `FollowMode`. Any running `Repos` is stopped either way.
        /// </summary>
        public void TrackObject(Transform trackMe = null)
        {
            _Follower.SetTarget(trackMe);

            if (trackMe != null)
            {
                _Mode = CameraViewMode.FollowMode;
            }

	        if (crRep != null)
	        {
		        StopCoroutine(crRep);
				crRep = null;
	        }
        }

        public void ToggleVerticalLock(bool value)
        {
            _Follower.ToggleVerticalLock(value);
        }

        /// <summary>
        /// `CrashMode` is set first because `MoveCamera` loops only while it holds. The helper's
        /// position is read once, at this call, and passed on; because the helper is parented to
        /// the camera, it moves along with it afterwards. Example: a target at (0,0,20) facing +z
        /// with `dist` 3 gives (0,0,17).
        /// </summary>
        public void SetModeCrash(Transform target, float dist)
        {
	        _Mode = CameraViewMode.CrashMode;
			_Follower.SetTarget(null);

	        if (_Helper == null)
	        {
		        _Helper = new GameObject("Helper");
		        _Helper.transform.SetParent(transform);
	        }

	        _Helper.transform.position = target.position + target.forward * -dist;
	        _Helper.transform.LookAt(target);
			
	        StartCoroutine(MoveCamera(_Helper.transform.position,target));
        }

		/// <summary>
		/// Ignored while a gradual slingshot move is still running. An instant move snaps and
		/// clears the flag at once; otherwise `SetCameraPos` clears it when it finishes. Both paths
		/// end by detaching the follower.
		/// </summary>
		public void SetModeSlingshot(Vector3 position, Vector3 lookAt, bool instant = true)
        {
            if (_CamReseting)
            {
                return;
            }
            _CamReseting = true;
            if (instant)
	        {
		        _Store.CamHandler.transform.position = position;
		        _Store.CamHandler.transform.LookAt(lookAt);
				_Mode = CameraViewMode.SlingshotMode;
                _CamReseting = false;
            }
	        else
	        {
		        StartCoroutine(SetCameraPos(position, lookAt));
	        }
		  
	        _Store.CamHandler.TrackObject(null);
        }

	    public IEnumerator SetCameraPos(Vector3 position, Vector3 lookAt)
	    {
			var rot = Quaternion.LookRotation(lookAt - position);
		    _Mode = CameraViewMode.SlingshotMode;

			// Stops on arrival, or as soon as another mode replaces `SlingshotMode`, for example
			// through `TrackObject` with a target or `SetModeCrash`. `_CamReseting` is cleared
			// either way. Speeds are 10 units and 40 degrees per second.
			while (_Mode == CameraViewMode.SlingshotMode)
	        {
		        transform.position = Vector3.MoveTowards(transform.position, position, Time.deltaTime * 10f);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, Time.deltaTime * 40f);
                yield return new WaitForEndOfFrame();
                if (position == transform.position && transform.rotation.eulerAngles == rot.eulerAngles)
				{
                    break;
                }
	        }

            _CamReseting = false;
        }

	    #region efectos

        public void ToggleSlomoMode(bool value)
	    {
		    if (value)
		    {
			    StartCoroutine(StartSlomoMode());
		    }
			else
			{
				StartCoroutine(StopSlomoMode());
		    }
	    }

        public void OverrideColorStrength(float val) {
            SlomoCorrection.Strength = val;
        }

	    /// <summary>
	    /// Raises `Strength` by 0.05 each frame, so going from 0 to 1 takes about 20 frames.
	    /// </summary>
	    private IEnumerator StartSlomoMode()
	    {
		    SlomoCorrection.Strength = 0f;
		    SlomoCorrection.enabled = true;

		    do
		    {
			    SlomoCorrection.Strength += 0.05f;
				yield return new WaitForEndOfFrame();
			} while(SlomoCorrection.Strength < 1f);
	    }

	    /// <summary>
	    /// Lowers `Strength` by 0.1 each frame (about 10 frames from 1), then disables the effect.
	    /// The do-while always applies at least one step.
	    /// </summary>
	    private IEnumerator StopSlomoMode()
	    {
		    do
		    {
			    SlomoCorrection.Strength -= 0.1f;
				yield return new WaitForEndOfFrame();
			} while (SlomoCorrection.Strength > 0f);

		    SlomoCorrection.enabled = false;
		}

        #endregion

        /// <summary>
        /// Does nothing in `SlingshotMode`. Otherwise it sets the mode to `None`, which also ends a
        /// running crash move, faces the camera along world +z and detaches the follower.
        /// </summary>
        public void OverrideCamera(Vector3 pos)
        {
	        if (_Mode == CameraViewMode.SlingshotMode)
	        {
		        return;
	        }
	        _Mode = CameraViewMode.None;
			transform.position = pos;
	        transform.forward = Vector3.forward;
	        _Follower.SetTarget(null);
		}

	    /// <summary>
	    /// Moves toward the crash viewpoint at about 10.15 units per second, looking at the target.
	    /// Leaving `CrashMode` only cuts the move short; the 1-second wait, the fade and the
	    /// `ProcessCrash` dispatch 2 seconds after the fade starts still follow.
	    /// </summary>
	    IEnumerator MoveCamera(Vector3 targetPos, Transform lookAt)
	    {
		    do
			{
				transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * 10.150f);
				transform.LookAt(lookAt);
				yield return new WaitForEndOfFrame();
			} while (transform.position != targetPos && _Mode == CameraViewMode.CrashMode);

			yield return new WaitForSeconds(1f);
			StartCoroutine(DoFade());
			
			yield return new WaitForSeconds(2f);
			FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ProcessCrash());
	    }

	    /// <summary>
	    /// While the 4-second blur runs, `_BlurCR` stays set, so repeated calls do nothing.
	    /// </summary>
	    public void ActivateBlur()
	    {
		    if (_BlurCR == null)
		    {
			    _BlurCR = StartCoroutine(DeBlurOverTime());
		    }
	    }

	    private IEnumerator DeBlurOverTime()
	    {
		    BlurAnimator.SetBool("Blur", true);
		    yield return new WaitForSeconds(4f);
		    BlurAnimator.SetBool("Blur", false);
			
		    _BlurCR = null;
	    }

	    private void SetBlur(float value)
	    {
	    }

        /// <summary>
        /// Alpha changes by `deltaTime` each frame. From 0 it reaches 1 in about a second, holds
        /// for one second, then falls back over about a second before the image is hidden. The
        /// starting alpha comes from the image's current color.
        /// </summary>
        private IEnumerator DoFade()
        {
            FadeImage.gameObject.SetActive(true);
            var color = FadeImage.color;
            do
            {
                color.a += Time.deltaTime;
                FadeImage.color = color;
                yield return new WaitForEndOfFrame();
            } while (color.a < 1);

            yield return new WaitForSeconds(1f);

            do
            {
                color.a -= Time.deltaTime;
                FadeImage.color = color;
                yield return new WaitForEndOfFrame();
            } while (color.a > 0);

            FadeImage.gameObject.SetActive(false);
        }

        #region helpers

	    private void FollowTarget()
	    {
		    if (_Store.CurrentBird != null)
		    {
			    _CurrentTarget = _Store.CurrentBird.transform;
		    }
	    }

	    /// <summary>
	    /// Returns to the start position facing the store's movement direction and stops any
	    /// running `Repos`.
	    /// </summary>
	    private void Reset()
	    {
		    _CurrentTarget = null;
		    transform.position = _StartPosition;
		    transform.LookAt(transform.position + _Store.MovementDirection);

	        if (crRep != null)
	        {
	            StopCoroutine(crRep);
	            crRep = null;
	        }
	    }

        #endregion
    }
}
