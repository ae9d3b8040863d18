/*
 * Draws route progress through shader properties on a single renderer and switches stop markers
 * between completed and not completed. Each segment's length is the sum of the distances between
 * its consecutive waypoints, and all positions along the route are fractions of the total length.
 * UpdateRouteRenderer computes the normalized offset of the start waypoint and the normalized
 * traversed length, wrapping past the route's end. It writes both through a MaterialPropertyBlock
 * and marks the stops whose SegmentId was traversed. Initialize must run first; Refresh calls it
 * on PlanetInitialize in the Planet UI and on restart. Update scrolls two texture offsets every
 * frame.
 */
using FluxUnity;
using MKExternal;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cynero.MK.Planet
{
    public class RouteRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Renderer _RouteRenderer = null;

        [SerializeField]
        private Transform _RouteStopsContainer = null;

        [SerializeField]
        private PlanetStopRenderer[] _RouteStops = null;

        [Range(-1, 1)]
        [SerializeField]
        int _CompletedAnimDirection = -1;
        [Range(-1, 1)]
        [SerializeField]
        int _NotCompletedAnimDirection = -1;
        [Range(0, 2)]
        [SerializeField]
        float _CompletedAnimSpeed = 1f;
        [Range(0, 2)]
        [SerializeField]
        float _NotCompletedAnimSpeed = 1f;

        private MaterialPropertyBlock _PropBlock;

        /// <summary>
        /// List indices serve as waypoint numbers for _StartIndex and curWp and are compared with
        /// the stops' SegmentId.
        /// </summary>
        private List<PlanetRouteSegmentData> _Route;
        private int _StartIndex;
        private float _RouteLength;
        private float _StartPoint;
        private float _EndPoint;
        /// <summary>
        /// UpdateRouteRenderer does nothing until Initialize has set this.
        /// </summary>
        private bool _Initialized;

        private PlanetStore _Store;
        private bool _Unregistered;

        /// <summary>
        /// Start from the material's offsets read in Awake and are then accumulated every frame by
        /// AnimateRouteTexture.
        /// </summary>
        private Vector2 _CompletedOffset;
        private Vector2 _NotCompletedOffset;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
            _Store.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
        
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetInitialize)
            {
                if (_Store.CurrentUiState == PlanetUIState.Planet)
                {
                    Debug.LogError($"RouteRenderer has been Initialized");                    
                    Initialize(_Store.PlanetSaveData.PlanetRoute, _Store.Database.StartWp);
                    UpdateRouteRenderer(_Store.Database.CurrentWp);
                }
            }
            else if (refreshEvent is PlanetStopReachedEvt)
            {
                UpdateRouteRenderer(_Store.Database.CurrentWp);
            }
            else if (refreshEvent is PlanetRestartGameEvt)
            {
                // Restart order: mark the game finished, reset the save, track the event, dispatch
                // NewGame, and then rebuild from the reset StartWp and CurrentWp.
                _Store.Database.Finished = true;
                _Store.Database.ResetSave();
                MKExternalInterface.Instance.TrackAnalyticsEvent("Planet", "Restarted Game", string.Empty, null);
                FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangeStateAct
                {
                    NewState = PlanetUIState.Planet,
                    NewGameState = PlanetGameState.NewGame,
                });
                Initialize(_Store.PlanetSaveData.PlanetRoute, _Store.Database.StartWp);
                UpdateRouteRenderer(_Store.Database.CurrentWp);
            }
        }

        private void Awake()
        {
            _PropBlock = new MaterialPropertyBlock();
            // Reading Renderer.material gives this renderer its own material instance, which
            // AnimateRouteTexture later writes to.
            _CompletedOffset = _RouteRenderer.material.GetTextureOffset("_CompletedTex");
            _NotCompletedOffset = _RouteRenderer.material.GetTextureOffset("_MainTex");
        }

        private void Update()
        {
            AnimateRouteTexture();
        }

        public void Initialize(List<PlanetRouteSegmentData> route, int startIndex)
        {
            // Replaces the serialized array with the container's active child stops.
            _RouteStops = _RouteStopsContainer.GetComponentsInChildren<PlanetStopRenderer>();

            _Route = route;
            _StartIndex = startIndex;
            // The total is 0 when no segment has at least two waypoints.
            _RouteLength = CalculateRouteTotalDistance();
            _Initialized = true;
        }

        public void UpdateSegment(float completed, int curWp)
        {
            if (completed <= 0f) // 0% we don't want to see any change 
            {
                return;
            }

            // Adds the raw distance, normalized by the total, onto the saved length. For example,
            // a total of 200 and completed 20 add 0.1 to _EndPoint.
            UpdateMaterial(_StartPoint, _EndPoint + completed / _RouteLength);

            var stopRenderer = _RouteStops.FirstOrDefault(x => x.SegmentId == curWp);
            if (stopRenderer != null)
            {
                stopRenderer.SetCompleted(true);
            }
        }

        public void UpdateRouteRenderer(int curWp)
        {
            if (!_Initialized)
            {
                return;
            }

            List<int> parts = new List<int>();

            float startPoint = 0f;
            // Normalized start offset. With segment lengths 10, 20, 30 and 40 (total 100) and
            // start index 2, this gives 30 / 100 = 0.3.
            for (int i = 0; i < _StartIndex; i++)
            {
                var segmentData = _Route[i];
                startPoint += GetSegmentDistance(segmentData.Waypoints);
            }
            if (startPoint > 0f)
            {
                startPoint /= _RouteLength;
            }

            float endPoint = 0f;
            // Without a wrap, start 2 and curWp 3 cover segment 2 only, giving 0.3. With a wrap,
            // start 2 and curWp 1 cover segments 2, 3 and 0, giving 80 / 100 = 0.8.
            if (curWp >= _StartIndex)
            {
                for (int i = _StartIndex; i < curWp; i++)
                {
                    var segment = _Route[i];
                    parts.Add(i);
                    endPoint += GetSegmentDistance(segment.Waypoints);
                }
            }
            else
            {
                for (int i = _StartIndex; i < _Route.Count; i++)
                {
                    var segment = _Route[i];
                    parts.Add(i);
                    endPoint += GetSegmentDistance(segment.Waypoints);
                }
                for (int i = 0; i < curWp; i++)
                {
                    var segment = _Route[i];
                    parts.Add(i);
                    endPoint += GetSegmentDistance(segment.Waypoints);
                }
            }
            if (endPoint > 0f)
            {
                endPoint /= _RouteLength;
            }

            _StartPoint = startPoint;
            _EndPoint = endPoint;
            // The second value is a normalized length measured from start, not an end position.
            UpdateMaterial(_StartPoint, _EndPoint);
            foreach (var stop in _RouteStops)
            {
                // When curWp equals the start index, no segments are recorded, so every stop
                // reverts to not completed.
                stop.SetCompleted(parts.Contains(stop.SegmentId));
            }
        }

        private void UpdateMaterial(float start, float length)
        {
            // Creates the block if Awake has not done so yet.
            if (_PropBlock == null)
            {
                _PropBlock = new MaterialPropertyBlock();
            }
            // Reading the existing block first keeps any other properties already set on it.
            _RouteRenderer.GetPropertyBlock(_PropBlock);
            _PropBlock.SetFloat("_RouteStart", start);
            _PropBlock.SetFloat("_RouteLength", length);
            _RouteRenderer.SetPropertyBlock(_PropBlock);
        }

        private float CalculateRouteTotalDistance()
        {
            return _Route.Sum(segment => GetSegmentDistance(segment.Waypoints));
        }

        private float GetSegmentDistance(List<RouteWaypoint> wps)
        {
            float result = 0f;
            // n waypoints give n - 1 distances; fewer than two waypoints give 0.
            for (int i = 0; i < wps.Count; i++)
            {
                if (i + 1 < wps.Count)
                {
                    var p1 = wps[i].Position;
                    var p2 = wps[i + 1].Position;
                    result += Vector3.Distance(p1, p2);
                }
            }
            return result;
        }

        private void AnimateRouteTexture()
        {
            float offset = _CompletedAnimSpeed * Time.deltaTime;

            // A direction of 1 scrolls positive and any other value scrolls negative. At speed 1
            // the offset moves one unit per second.
            _CompletedOffset.y += _CompletedAnimDirection == 1 ? offset : -offset;

            // The offset resets to 0 when it reaches one full unit in the direction of travel.
            if (_CompletedAnimDirection == -1 && _CompletedOffset.y <= -1f || _CompletedAnimDirection == 1 && _CompletedOffset.y >= 1f)
            {
                _CompletedOffset.y = 0f;
            }

            // Writes go to the renderer's material instance each frame, separate from the property
            // block used for the route values.
            _RouteRenderer.material.SetTextureOffset("_CompletedTex", _CompletedOffset);

            float notCompletedOffset = _NotCompletedAnimSpeed * Time.deltaTime;

            _NotCompletedOffset.y += _NotCompletedAnimDirection == 1 ? notCompletedOffset : -notCompletedOffset;

            if (_NotCompletedAnimDirection == -1 && _NotCompletedOffset.y <= -1f || _NotCompletedAnimDirection == 1 && _NotCompletedOffset.y >= 1f)
            {
                _NotCompletedOffset.y = 0f;
            }

            _RouteRenderer.material.SetTextureOffset("_MainTex", _NotCompletedOffset);
        }
    }
}
