/*
 * Drives the slingshot: loading a bird into the sling seat, dragging and releasing it, and drawing
 * the two bands. Init, reload and bird-freed events from the store come through Refresh, while
 * OnDrag and OnDragEnd receive input forwarded by SlingshotDrag. A release past a fixed pull
 * distance fires CurrentFlier, clears it and hides the drag handle until the next reload puts a
 * new bird in the seat. The team area's spawn slots supply birds, and tapping a slot swaps its
 * bird with the one in the sling.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class SlingshotRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Rest pose of the seat; drags and releases always measure from and return to it.
        /// </summary>
        public Transform SlingChairPosition;
        public Transform SlingChair;
        public Transform RightSlingHook;
        public Transform LeftSlingHook;
        public Transform RightChairHook;
        public Transform LeftChairHook;

        public Transform LeftLimitPoint;
        public Transform RightLimitPoint;

        public Transform CamStartPos;
        public SlingshotDrag SDrag;

        public LineRenderer LeftLine;
        public LineRenderer RightLine;
        
        public Transform SpawnRoot;
        public float DragPlaneAngle = 25;
        public float DragPlaneSize = 20;

        public AudioClip SlingDrag;
        public AudioClip SlingRelease;
        
        private FlyAngryStore _Store;
        private bool _Uregistered;
        /// <summary>
        /// Bird sitting in the seat; null between a shot and the next reload, and drag input is
        /// ignored while it is null.
        /// </summary>
        public BaseFlier CurrentFlier { get; private set; }
        private AudioSource _SlingAudio;
        
        private void Start()
        {
            _SlingAudio = GetComponent<AudioSource>();
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);

            LeftLine.positionCount = 2;
            RightLine.positionCount = 2;

            LeftLine.startWidth = LeftLine.endWidth = RightLine.startWidth = RightLine.endWidth = 0.2f;
        }

        private void Update()
        {
            // Redrawn every frame so the bands follow the seat while it is dragged or flying back
            // after a release.
            RightLine.SetPosition(0, RightSlingHook.position);
            RightLine.SetPosition(1, RightChairHook.position);

            LeftLine.SetPosition(0, LeftChairHook.position);
            LeftLine.SetPosition(1, LeftSlingHook.position);
        }

        private void ResetCam()
        {
            _Store.CamHandler.SetModeSlingshot(CamStartPos.position, SlingChairPosition.position, true);
        }

        private void Initialize()
        {
            foreach (var spawn in _Store.TeamArea.SlingSpawnList)
            {
                // Listeners are cleared first so repeated InitSlingshotEvents do not register
                // SwapBird more than once per slot.
                spawn.OnClickEvent.RemoveAllListeners();
                spawn.OnClickEvent.AddListener(SwapBird);
            }

            _Store.CamHandler.SetModeSlingshot(CamStartPos.position, SlingChairPosition.position);
            SDrag.Init(SlingChair, SlingChairPosition, DragPlaneAngle, DragPlaneSize);
            RightLine.enabled = LeftLine.enabled = true;
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new SlingshotInitialized());
        }

        public void OnDrag(Vector3 pos)
        {
            if (CurrentFlier == null)
            {
                return;
            }

            SlingChair.position = pos;
            // Points from the dragged seat toward a spot 2 units in front of the rest pose, which
            // is the launch direction the camera follows.
            var dir = (SlingChairPosition.position + SlingChairPosition.forward *2 - SlingChair.position).normalized;
            
            _Store.CamHandler.Reposition(SlingChairPosition.position, dir, 
                SlingChairPosition.position.z - CamStartPos.position.z);
            
            // Past about 0.39 units from rest (0.15 squared) the seat faces the rest point; closer
            // than that it faces along the launch direction.
            if((SlingChairPosition.position - SlingChair.position).sqrMagnitude > 0.15f)
                SlingChair.LookAt(SlingChairPosition);
            else
            {
                SlingChair.LookAt(SlingChair.position + dir);   
            }
            
            
            // Without force, Play is skipped while the drag sound is still playing, so repeated
            // drag calls don't restart it.
            Play(SlingDrag);
        }

        /// <summary>
        /// allwaysplay replaces a clip that is still playing; otherwise a new clip only starts once
        /// the source is idle.
        /// </summary>
        private void Play(AudioClip aClip, bool allwaysplay = false)
        {
            if (aClip == null)
                return;
            
            if(_SlingAudio == null)
            {
                return;
            }
            
            if (!_SlingAudio.isPlaying || allwaysplay)
            {
                _SlingAudio.clip = aClip;
                _SlingAudio.Play();
            }
            
        }
        
        public void SwapBird(SlingSpawnpoint spawnpoint)
        {
            var flyer = spawnpoint.Flier;

            if (flyer == null)
            {
                return;
            }

            // The bird already in the sling goes back into the tapped slot, so the two swap
            // places.
            if (CurrentFlier != null)
            {
                spawnpoint.OverrideFlier(CurrentFlier);
            }

            CurrentFlier = flyer;
            CurrentFlier.Select();
            SlingChair.localPosition = SlingChairPosition.localPosition;
            CurrentFlier.Prepare();
            CurrentFlier.transform.SetParent(SlingChair, false);
            CurrentFlier.transform.localPosition = CurrentFlier.SlingshotAnchor;
        }

        private void IncreaseTeam(BaseFlier flier)
        {
            var freeSpot = _Store.TeamArea.GetNextEmptySlot();

            if (freeSpot < 0)
            {
                return;
            }

            _Store.TeamArea.SlingSpawnList[freeSpot].SetFlier(flier);
        }
        /// <summary>
        /// A fresh handle is shown on every reload, but a bird is only loaded when the sling is
        /// empty, so a bird waiting in it is kept.
        /// </summary>
        private void Reload()
        {
            SDrag.gameObject.SetActive(true);
            
            if (CurrentFlier == null)
                CurrentFlier = GetNextFlier();
            else
            {
                return;
            }
            SlingChair.localPosition = SlingChairPosition.localPosition;
            CurrentFlier.Prepare();
            CurrentFlier.transform.SetParent(SlingChair, false);
            CurrentFlier.transform.localPosition = CurrentFlier.SlingshotAnchor;
        }

        private BaseFlier GetNextFlier()
        {
            // Takes the first filled slot in list order; null when every slot is empty.
            for (int i = 0; i < _Store.TeamArea.SlingSpawnList.Count; i++)
            {
                if (_Store.TeamArea.SlingSpawnList[i].IsSet)
                {
                    return _Store.TeamArea.SlingSpawnList[i].GetFlier();
                }
            }

            return null;
        }

        public void OnDragEnd()
        {
            // Pull strength is the seat's local distance from rest; a pull of 4 is above the 3.5
            // threshold and fires with 4 * 50 = 200.
            var force = Vector3.Distance(SlingChair.localPosition, SlingChairPosition.localPosition);
            if (force > 3.5f)
            {
                if (CurrentFlier != null)
                {
                    // The launch direction is the reverse of the pull, from the seat back toward
                    // rest.
                    CurrentFlier.Fire(SlingChairPosition.localPosition - SlingChair.localPosition, force * 50);

                    StartCoroutine(SlingChairFollow(CurrentFlier.transform));
                    // Clearing the bird and hiding the drag handle block further drags until the
                    // next ReloadSlingshotEvent.
                    CurrentFlier = null;
                    SDrag.gameObject.SetActive(false);
                    Play(SlingRelease, true);
                }
            }
            else
            {
                // A short pull is cancelled: the seat snaps back and the camera returns to its
                // start.
                SlingChair.localPosition = SlingChairPosition.localPosition;
                SlingChair.localRotation = SlingChairPosition.localRotation;
                ResetCam();
            }
        }

        /// <summary>
        /// For 0.25 s the seat copies the launched bird's motion each frame, then for another 0.25
        /// s it eases 10% of the way back per frame before snapping to rest facing forward.
        /// </summary>
        private IEnumerator SlingChairFollow(Transform tFlier)
        {
            var t = Time.time;
            
            var lPos = tFlier.transform.position;
            while (Time.time - t < 0.25f)
            {
                yield return new WaitForEndOfFrame();

                var dif = tFlier.position - lPos;
                SlingChair.transform.position += dif;

                lPos = tFlier.transform.position;
            }

            t = Time.time;
            
            while (Time.time - t < 0.25f)
            {
                yield return new WaitForEndOfFrame();
                SlingChair.localPosition = Vector3.Lerp(SlingChair.localPosition, SlingChairPosition.localPosition, 0.1f);
            }

            SlingChair.localPosition = SlingChairPosition.localPosition;
            SlingChair.LookAt(SlingChairPosition.position + SlingChairPosition.forward * 2);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is InitSlingshotEvent)
            {
                Initialize();
                return;
            }

            if (refreshEvent is ReloadSlingshotEvent)
            {
                Reload();
                // The camera is reset even when Reload kept the bird already in the sling.
                ResetCam();
                return;
            }

            if (refreshEvent is BirdFreedEvent)
            {
                var brd = refreshEvent as BirdFreedEvent;
                // A freed bird joins the first empty team slot and is dropped when no slot is
                // free.
                IncreaseTeam(brd.Flier);
            }
        }

        private void PlayClip(AudioClip clip)
        {
            if (clip == null)
                return;
        }
        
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
    }
}
