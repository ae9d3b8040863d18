/*
 * Shows and enables a close button only while the WakaBubbleStore exists and reports the Playing
 * state. A click dispatches MKWakkaBubbleClose through MKDispatcher. The button registers as a
 * store observer in Start and unregisters in OnDestroy, and every Refresh recomputes its
 * visibility. Clicks within two seconds after the button becomes visible are ignored.
 */
using System;
using UnityEngine;
using PeldaNor;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FluxUnity;


public class WakaGameCloseButton : MonoBehaviour, IPointerClickHandler, IFluxStoreObserver
{
    Image buttonGraphic;
    private Button button;
    /// <summary>
    /// Stays at DateTime.MinValue until the button is first shown, so no click is ever blocked
    /// before then.
    /// </summary>
    private DateTime onEnableDateTime;

    // Start is called before the first frame update
    void Start()
    {
        buttonGraphic = GetComponent<Image>();
        button = GetComponent<Button>();
        FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.RegisterObserver(this);
    }

    private void OnDestroy()
    {
        WakaBubbleStore store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.InstanceExists ? FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance : null;
        // Guarded because the store may no longer exist by the time this object is destroyed.
        if (store != null)
        {
            store.UnregisterObserver(this);
        }
    }

    public void Refresh(IFluxEvent refreshEvent)
    {
        // A missing store counts as not playing, so the button hides itself instead of failing.
        bool canBeEnabled = FluxBaseMonoBehaviourStore<WakaBubbleStore>.InstanceExists && FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.GameState == WakaGameState.Playing;
        // The timestamp is taken only when the button goes from hidden to shown. Repeated Refresh
        // calls while playing do not restart the two-second window.
        if (canBeEnabled && !buttonGraphic.enabled)
        {
            onEnableDateTime = DateTime.Now;
        }
        buttonGraphic.enabled = canBeEnabled;
        button.enabled = canBeEnabled;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if ((DateTime.Now - onEnableDateTime) < TimeSpan.FromSeconds(2)) //accidental clicks, this close to animation beginning.
        {
            return;
        }
        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakkaBubbleClose());
    }
}
