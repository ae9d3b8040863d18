/*
 * Runs the planet view: camera zoom transitions, placement of geographic positions on the planet
 * mesh, and stepping the current waypoint forward when a stop is reached. Start registers this
 * renderer with the PlanetStore and caches the mesh bounds, which ConvertGeoPositionToWorld uses
 * as the radius. Refresh zooms out for the Question UI, zooms in when the game state is None or
 * the game restarts, and on a reached stop advances Database.CurrentWp with wrap-around. When
 * CurrentWp comes back to StartWp it starts the finish sequence; otherwise a continent change is
 * dispatched. Both zooms are coroutines that ramp MasterEffects.Interpolation over two seconds and
 * then set the music low-pass filter.
 */
using FluxUnity;
using PeldaNor.Utils;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// A negative execution order runs this component's Unity callbacks ahead of components that
    /// keep the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(-300)]
    public class PlanetRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Animator m_CameraAnimator = default;
        [SerializeField]
        private MasterEffectsController m_MasterEffects = default;
        [SerializeField]
        private Transform m_PlanetTransform = default;
        [SerializeField]
        private PlanetBackgroundMusicRenderer m_MusicRenderer = default;

        /// <summary>
        /// Mesh-space bounds of the shared mesh; extents.z serves as the planet radius in
        /// ConvertGeoPositionToWorld.
        /// </summary>
        private Bounds m_PlanetBounds;
        private int m_ButtonState = default;

        private PlanetStore _Store;
        private bool _Unregistered;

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
            if (refreshEvent is PlanetChangeStateEvt)
            {
                if (_Store.CurrentUiState == PlanetUIState.Question && _Store.CurrentUiState != PlanetUIState.Restart)
                {
                    ZoomOut();
                }
                else if (_Store.CurrentGameState == PlanetGameState.None && _Store.CurrentUiState != PlanetUIState.Restart)
                {
                    ZoomIn();
                }
            }
            else if (refreshEvent is PlanetStopReachedEvt)
            {
                // The continent of the segment being left is read before the waypoint advances, so
                // it can be compared with the next one below.
                var data = _Store.GetSegmentData(_Store.Database.CurrentWp);
                var cont = data.Continent;
                _Store.Database.CurrentWp++;
                // Wraps past the last route id. For example, with route ids 0 to 9, CurrentWp 9
                // becomes 10, which is greater than 9, so it resets to 0.
                if (_Store.Database.CurrentWp > _Store.PlanetSaveData.PlanetRoute.Last().Id)
                {
                    _Store.Database.CurrentWp = _Store.PlanetSaveData.PlanetRoute.First().Id;
                }
                
                bool finished = false;
                // Arriving back at the start waypoint completes the loop. The finish sequence runs
                // and the continent change below is suppressed.
                if (_Store.Database.CurrentWp == _Store.Database.StartWp)
                {
                    StartCoroutine(_Store.ShowFinish());
                    ZoomOut();
                    finished = true;
                }

                var newData = _Store.GetSegmentData(_Store.Database.CurrentWp);
                var newCont = newData.Continent;

                if (cont != newCont && !finished)
                {
                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangedContinentAct { Continent = newCont, InGame = true });
                }
            }
            else if (refreshEvent is PlanetRestartGameEvt)
            {
                ZoomIn();
            }
        }

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
            _Store.RegisterObserver(this);
            m_PlanetBounds = m_PlanetTransform.GetComponent<MeshFilter>().sharedMesh.bounds;
        }

        public Vector3 ConvertGeoPositionToWorld(Vector2 geoPosition, float altitude = 0f)
        {
            // Rotates the forward vector (0,0,1) by x degrees about -right and then by y degrees
            // about -up. Geo (0,0) therefore stays on local +Z.
            Vector3 localPosition = Quaternion.AngleAxis(geoPosition.y, -Vector3.up) *
                Quaternion.AngleAxis(geoPosition.x, -Vector3.right) * new Vector3(0, 0, 1);
            // Scales the unit direction by the radius plus the altitude in mesh space.
            // TransformPoint then applies the planet's scale, rotation and position.
            localPosition *= m_PlanetBounds.extents.z + altitude;
            return m_PlanetTransform.TransformPoint(localPosition);
        }
        public Vector3 CalculateNormal(Vector3 worldPosition)
        {
            // Outward direction from the planet transform's position to the given point.
            return (worldPosition - m_PlanetTransform.position).normalized;
        }
        public void ZoomIn(UnityAction callback = null)
        {
            m_CameraAnimator.SetBool("Planet_ON", true);
            StartCoroutine(ZoomInPlanet(callback));
        }
        public void ZoomOut()
        {
            StartCoroutine(ZoomOutPlanet());
        }

        /// <summary>
        /// Re-reads the bounds from the current shared mesh in the same way Start does.
        /// </summary>
        public void GetPlanetBounds()
        {
            m_PlanetBounds = m_PlanetTransform.GetComponent<MeshFilter>().sharedMesh.bounds;
        }

        private IEnumerator ZoomInPlanet(UnityAction callback = null)
        {
            // Counts down from 2 s, so Interpolation runs from about 1 to 0. The last value
            // written can be slightly negative, for example timer 0.01 minus deltaTime 0.016 gives
            // -0.006 and a percent of -0.003.
            float timer = 2f;

            FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetMascotAct { MascotState = PlanetMascotState.Spaceship });
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                float percent = timer / 2f;
                m_MasterEffects.Interpolation = percent;
                yield return null;
            }

            // A further 0.2 s pause follows the ramp before the callback runs and the filter
            // changes.
            yield return new WaitForSeconds(0.2f);

            callback?.Invoke();
            m_MusicRenderer.SetAudioLowpassFilter(9000);
        }

        private IEnumerator ZoomOutPlanet()
        {
            // Counts up, so Interpolation runs from about 0 to 1. The final write can slightly
            // exceed 1, for example 1.99 plus 0.016 gives 2.006 and a percent of 1.003.
            float timer = 0.001f;
            FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetMascotAct { MascotState = PlanetMascotState.Spaceship });

            while (timer <= 2f)
            {
                timer += Time.deltaTime;
                float percent = timer / 2f;
                m_MasterEffects.Interpolation = percent;
                yield return null;
            }
            // Zooming out ends with a cutoff of 2000, compared with 9000 after zooming in.
            m_MusicRenderer.SetAudioLowpassFilter(2000);
        }
    }
}
