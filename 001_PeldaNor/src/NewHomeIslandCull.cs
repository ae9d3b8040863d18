/*
 * Shows only the island renderers whose scroll progress lies near the scroller's horizontal
 * position and hides the rest. Start holds updates off for CullDelay seconds, subscribes to the
 * catalog renderer's update event, then caches its island array. Update recomputes visibility only
 * when the scroll position has moved.
 */
using System.Collections;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;

// For performance, keeps only the island renderers near the scroll position active.
public class NewHomeIslandCull : MonoBehaviour
{
    public ScrollRect IslandScroller;
    public NewHomeCatalogRenderer NewHomeCatalogRenderer;
    public float CullScrollNormalizedDistanceThreshold = 0.3f;
    public float CullDelay = 5f;
    CatalogIslandRenderer[] islandRenderers;
    /// <summary>
    /// The value -1 lies outside the usual 0–1 range, so the first Update after enabling normally
    /// runs the visibility loop.
    /// </summary>
    float IslandScrollerLastNormalizedPosition = -1;

    IEnumerator Start() {
        enabled = false;
        NewHomeCatalogRenderer.OnCatalogIslandRenderersUpdated.AddListener(OnCatalogIslandRenderersUpdated);
        yield return new WaitForSeconds(CullDelay);
        enabled = true;
        OnCatalogIslandRenderersUpdated();
    }

    void OnDestroy() {
        NewHomeCatalogRenderer.OnCatalogIslandRenderersUpdated.RemoveListener(OnCatalogIslandRenderersUpdated);
    }

    void OnCatalogIslandRenderersUpdated() {
        islandRenderers = NewHomeCatalogRenderer.IslandRenderers;
    }

    void Update() {
        if (islandRenderers == null) {
            return;
        }

        if (IslandScroller.horizontalNormalizedPosition == IslandScrollerLastNormalizedPosition) {
            return;
        }
        IslandScrollerLastNormalizedPosition = IslandScroller.horizontalNormalizedPosition;

        for (int i = 0; i < islandRenderers.Length; i++) {
            islandRenderers[i].gameObject.SetActive(ShouldIslandBeCulled(islandRenderers[i]));
        }
    }

    /// <summary>
    /// Returns true for islands within the threshold, so those are activated. For example, progress
    /// 0.5 at position 0.7 gives 0.2 &lt; 0.3 and stays active, while 0.1 gives 0.6 and is hidden.
    /// </summary>
    bool ShouldIslandBeCulled(CatalogIslandRenderer islandRenderer) {
        float scrollDistance = Mathf.Abs(islandRenderer.InSectionScrollProgress - IslandScroller.horizontalNormalizedPosition);
        return scrollDistance < CullScrollNormalizedDistanceThreshold;
    }
}
