/*
 * Snaps the catalog scroller to the nearest island after a drag ends. OnEndDrag starts a coroutine
 * that checks each frame until the inertial velocity falls below SnapSpeedThreshold. Snap then
 * stops the scroller and tweens its horizontal position to the closest island's scroll progress. A
 * new left-button press or an island gaining camera focus calls StopSnap, which cancels the
 * pending check and any running tween and clears the snapping flag.
 */
using DG.Tweening;
using PeldaNor;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// After scrolling in the catalog store, snaps to nearest island.
[RequireComponent(typeof(ScrollRect))]
public class NewHomeScrollerIslandSnap : MonoBehaviour,
    IEndDragHandler, IInitializePotentialDragHandler {
    public float SnapSpeedThreshold = 20f;
    public float SnapDuration = 0.5f;
    public NewHomeCameraRenderer NewHomeCameraRenderer;
    public NewHomeCatalogRenderer HomeCatalogRenderer;

    ScrollRect scroller;
    bool snapping;
    Tween snapTween;
    IEnumerator snapCheckRoutine;

    // For just stopping snapping if the player stops velocity (scroller has inertia).
    public virtual void OnInitializePotentialDrag(PointerEventData eventData) {
        if (eventData.button != PointerEventData.InputButton.Left) {
            return;
        }
        StopSnap();
    }

    void Awake() {
        scroller = GetComponent<ScrollRect>();
    }

    void Update() {
        if (NewHomeCameraRenderer.IsIslandBeingFocused) {
            StopSnap();
        }
    }

    bool ShouldSnap() {
        float velocity = scroller.velocity.magnitude;
        // The snapping flag blocks a second snap while a tween is still running.
        return !snapping && velocity < SnapSpeedThreshold;
    }

    public virtual void OnEndDrag(PointerEventData eventData) {
        snapCheckRoutine = SnapCheckLoop();
        StartCoroutine(snapCheckRoutine);
    }

    IEnumerator SnapCheckLoop() {
        // If the scroller is already still when the drag ends, the loop body never runs and no
        // snap happens.
        while (scroller.velocity.magnitude > 0) {
            if (ShouldSnap()) {
                Snap();
                yield break;
            }
            yield return null;
        }
    }

    void Snap() {
        snapping = true;
        scroller.StopMovement();

        // Calculate nearest island.
        CatalogIslandRenderer[] catalogIslandRenderers = HomeCatalogRenderer.IslandRenderers;
        // The focused island is only the starting value. With any islands present, the first one
        // beats float.MaxValue and replaces it.
        CatalogIslandRenderer nearestIslandRenderer = NewHomeCameraRenderer.FocusedIslandRenderer;
        float minDistFromScrollPos = float.MaxValue;
        for (int i = 0; i < catalogIslandRenderers.Length; i++) {
            float dist = Mathf.Abs(catalogIslandRenderers[i].InSectionScrollProgress - scroller.horizontalNormalizedPosition);
            // Strict less-than keeps the earlier island on ties. For example, position 0.5 stays
            // with an island at 0.4 rather than one at 0.6.
            if (dist < minDistFromScrollPos) {
                nearestIslandRenderer = catalogIslandRenderers[i];
                minDistFromScrollPos = dist;
            }
        }

        // Moves horizontalNormalizedPosition from its current value to the target over
        // SnapDuration. Snapping stays true until the tween completes or StopSnap clears it.
        snapTween = DOTween.To(
            () => scroller.horizontalNormalizedPosition,
            (val) => { scroller.horizontalNormalizedPosition = val; },
            nearestIslandRenderer.InSectionScrollProgress,
            SnapDuration).
            OnComplete(() => {
                snapping = false;
            });
    }

    void StopSnap() {
        if (snapCheckRoutine != null) {
            StopCoroutine(snapCheckRoutine);
            snapCheckRoutine = null;
        }

        if (snapTween != null) {
            snapTween.Kill();
            snapTween = null;
        }

        snapping = false;
    }
}
