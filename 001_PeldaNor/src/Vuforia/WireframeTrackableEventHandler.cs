/*
 * Shows or hides everything under a tracked target as tracking is gained and lost. Start finds the
 * TrackableBehaviour on the same GameObject and registers this handler with it. After that, each
 * status change goes to OnTrackableStateChanged, which calls OnTrackingFound or OnTrackingLost.
 * Those two methods toggle the enabled flag of every Renderer, Collider and WireframeBehaviour
 * among the children and log the trackable's name.
 */
using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A custom handler that implements the ITrackableEventHandler interface.
    /// </summary>
    public class WireframeTrackableEventHandler : MonoBehaviour,
                                                  ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES
 
        /// <summary>
        /// Set once in Start. Both private handlers read its TrackableName, so they depend on Start
        /// having found the component.
        /// </summary>
        private TrackableBehaviour mTrackableBehaviour;

        #endregion // PRIVATE_MEMBER_VARIABLES



        #region MONOBEHAVIOUR_METHODS
    
        /// <summary>
        /// Until Start runs, this handler is not registered and receives no tracking callbacks.
        /// </summary>
        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // If this GameObject has no TrackableBehaviour, nothing is registered and this handler
            // never hears of state changes.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // MONOBEHAVIOUR_METHODS



        #region PUBLIC_METHODS
    
        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
            // DETECTED, TRACKED and EXTENDED_TRACKED count as visible. Every other status hides the children.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }

        #endregion // PUBLIC_METHODS



        #region PRIVATE_METHODS

        private void OnTrackingFound()
        {
            // Passing true includes inactive children, so components under deactivated objects are
            // switched as well. The arrays are fetched again on each call, so children added later
            // are also covered.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);
    
            // Enable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = true;

            // Enable colliders:
            foreach (Collider component in colliderComponents)
                component.enabled = true;

            // Enable Wireframe:
            foreach (WireframeBehaviour component in wireframeComponents)
                component.enabled = true;

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }


        /// <summary>
        /// Mirrors OnTrackingFound: it runs the same three component lookups and sets each enabled
        /// flag to false.
        /// </summary>
        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);
    
            // Disable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = false;

            // Disable colliders:
            foreach (Collider component in colliderComponents)
                component.enabled = false;

            // Disable Wireframe:
            foreach (WireframeBehaviour component in wireframeComponents)
                component.enabled = false;

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        #endregion // PRIVATE_METHODS
    }
}
