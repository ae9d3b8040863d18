/*
 * Mirrors the surprisery store's daily-surprise availability into an animator bool on each
 * refresh, and forces the island name text to redraw when that availability changes; Awake caches
 * both components, so it must run before Refresh.
 */
using UnityEngine;
using Flux;
using PeldaNor;

public class CatalogSurpriseryIslandRenderer : FluxBaseMonoBehaviourRenderer
{
    public GameObject NoSurpriseAvailableRoot;
    private Animator animator;
    private PeldaNor.CatalogIslandNameRenderer CatalogIslandNameRenderer;
    /// <summary>
    /// Starts false, so a first refresh that finds a surprise available also forces a text update.
    /// </summary>
    private bool LastDailySurpriseAvailable;
    public override StoreType StoreType
    {
        get { return StoreType.SURPRISERY_STORE; }
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        CatalogIslandNameRenderer = FindObjectOfType<PeldaNor.CatalogIslandNameRenderer>();
    }

    public override void Refresh(IFluxEvent refreshEvent)
    {
        bool IsDailySurpriseAvailable = SurpriseryStore.Instance.IsDailySurpriseAvailable();
        animator.SetBool("Present", IsDailySurpriseAvailable);

        if (IsDailySurpriseAvailable != LastDailySurpriseAvailable)
        {
            LastDailySurpriseAvailable = IsDailySurpriseAvailable;
            CatalogIslandNameRenderer.ForceTextUpdate();
        }
    }
}
