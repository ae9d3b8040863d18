/*
 * Builds the row of island objects in the hub scroller from the catalog and keeps only the islands
 * near the selected one active. RefreshIslands filters the catalog items, then shrinks the scroll
 * content and the camera tween range to fit the island count. It replaces each placeholder's
 * island with a newly spawned prefab and announces the new list with MKHubFinishedCreatingIslands.
 * Focus events and passive scroll events both end in RenderIslands, which turns on only the
 * placeholders around the selected island. Observing the catalog and hub navigator stores starts
 * in Start and is undone once in OnDestroy.
 */
using FluxUnity;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class HubIslandsRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private TweenUtils _CameraTween;

        [SerializeField]
        private RectTransform _ScrollViewContent;

        [SerializeField]
        private IslandPlaceholder[] _IslandPositions;

        [SerializeField]
        private IslandsDatabase _IslandsDatabase;

        /// <summary>
        /// Neighbour window sizes for RenderIslands; the larger one applies while the hub intro has
        /// not been seen yet.
        /// </summary>
        private const int ISLANDS_TO_SHOW_EACH_SIDE = 3;
        private const int ISLANDS_TO_SHOW_EACH_SIDE_INTRO_ANIM = 4;

        private List<ICatalogItem> _IslandsToShow;
        private Vector2 _InitialScrollerSize;

        #region IFluxStoreObserver

        private bool _Unregistred = false;

        #endregion

        #region Unity lifecycle
        void Start()
        {
            CatalogStore.Instance.RegisterObserver(this);
            HubNavigatorStore.Instance.RegisterObserver(this);

            // Captured before the first RefreshIslands so every rebuild scales from the original
            // width instead of compounding on the previous result.
            _InitialScrollerSize = _ScrollViewContent.sizeDelta;
            RefreshIslands();
        }

        void OnDestroy()
        {
            if (!_Unregistred)
            {
                if (CatalogStore.InstanceExists)
                {
                    CatalogStore.Instance.UnregisterObserver(this);
                }

                if (HubNavigatorStore.InstanceExists)
                {
                    HubNavigatorStore.Instance.UnregisterObserver(this);
                }

                _Unregistred = true;
            }
        }

        #endregion

        #region IFluxStoreObserver

        public override void Refresh(IFluxEvent refreshEvent)
        {

            if (refreshEvent is MKCatalogRefresh)
            {
                // Catalog refreshes that arrive before the store is ready are ignored, so the
                // rebuild waits for a later refresh.
                if (CatalogStore.Instance.IsReady)
                {
                    RefreshIslands();
                }
            }
            else if (refreshEvent is MKHubFocusInIsland)
            {
                HubIslandRenderer focusedIsland = ((MKHubFocusInIsland)refreshEvent).FocusedIsland;
                RenderIslands(focusedIsland);
            }
            else if (refreshEvent is MkHubPassiveRefreshIslands)
            {
                // Passive refreshes carry only a raw scroll position, so the selected island is
                // found by nearest ScrollPos rather than passed in.
                float scrollPos = ((MkHubPassiveRefreshIslands)refreshEvent).ScrollPos;
                UpdateClosestIslands(scrollPos);
            }
        }



        #endregion

        /// <summary>
        /// Spawns all the Island gameobjects to be rendered
        /// under the Island Scroller. Randomizes which content 
        /// will be rendered into each island, spawns the images
        /// to be displayed into the island and activates islands
        /// based on how many islands are being "spawned".
        /// </summary>
        private void RefreshIslands()
        {
            _IslandsToShow = new List<ICatalogItem>();

            List<ICatalogItem> itemsFromCatalog = CatalogStore.Catalog.CatalogItems;
            for (int i = 0; i < itemsFromCatalog.Count; i++)
            {
                ICatalogItem itemFromCatalog = itemsFromCatalog[i];

                // Content items survive only if the content manager knows their id, containers
                // survive unless they are games, and any other item type is kept. Catalog order is
                // preserved.
                if (itemFromCatalog.ItemType == CatalogItemType.Content)
                {
                    int contentId = ((CatalogContent)itemFromCatalog).ContentID;
                    if (ContentManager.Instance.CheckIfContentInfoExists(contentId))
                    {
                        _IslandsToShow.Add(itemFromCatalog);
                    }
                    else
                    {
                        Debug.LogError($"Content id {contentId} not found on ContentDB. Discarding island..");
                        continue;
                    }
                }
                else if (itemFromCatalog.ItemType == CatalogItemType.Container)
                {
                    CatalogContainerType containerType = ((CatalogContainer)itemFromCatalog).ContainerType;
                    if (containerType != CatalogContainerType.Game)
                    {
                        _IslandsToShow.Add(itemFromCatalog);
                    }
                }
                else
                {
                    _IslandsToShow.Add(itemFromCatalog);
                }
            }

            int numOfPositions = _IslandPositions.Length;
            // Items beyond the number of placeholders are dropped.
            int numIslands = Mathf.Min(numOfPositions, _IslandsToShow.Count);

            // Camera progress range and scroll width shrink with the island count. For example, 10
            // placeholders and 5 islands give MaxProgress 4/10 = 0.4, so the content becomes 40%
            // of its initial width.
            _CameraTween.MaxProgress = ((float)(numIslands - 1) / numOfPositions);

            Vector2 newScrollerSize = _InitialScrollerSize;
            newScrollerSize.x *= _CameraTween.MaxProgress;

            _ScrollViewContent.sizeDelta = newScrollerSize;

            _Islands = new List<HubIslandRenderer>();

            // Every placeholder is visited, not just the used ones, so an island from a previous
            // build is destroyed and unused placeholders are hidden.
            for (int i = 0; i < numOfPositions; i++)
            {
                var islandPosition = _IslandPositions[i];

                //remove if island places already inst
                if (islandPosition.Island != null)
                {
                    Destroy(islandPosition.Island.gameObject);
                }

                if (i < numIslands)
                {
                    islandPosition.gameObject.SetActive(true);

                    var item = _IslandsToShow[i];
                    // Resources are looked up by content type for content items and by container
                    // type for containers; everything else takes the database default.
                    if (item.ItemType == CatalogItemType.Content)
                    {
                        ContentType? contentType = ContentManager.Instance.GetContentType(((CatalogContent)item).ContentID);
                        var resources = _IslandsDatabase.GetResourcesForIsland(contentType);
                        SpawnIsland(resources, islandPosition, i, numIslands, item);
                    }
                    else if (item.ItemType == CatalogItemType.Container)
                    {
                        CatalogContainerType containerType = ((CatalogContainer)item).ContainerType;
                        var resources = _IslandsDatabase.GetResourcesForIsland(containerType);
                        SpawnIsland(resources, islandPosition, i, numIslands, item);
                    }
                    else
                    {
                        SpawnIsland(_IslandsDatabase.DefaultIsland, islandPosition, i, numIslands, item);
                    }
                }
                else
                {
                    islandPosition.gameObject.SetActive(false);
                }
            }

            // IslandSpacing is the reciprocal of the island count, so 4 islands give 0.25.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubFinishedCreatingIslands()
            {
                Islands = _Islands,
                IslandSpacing = 1f / numIslands
            });
        }

        /// <summary>
        /// Creates the island prefab under the placeholder and registers it. Parenting with
        /// worldPositionStays false keeps the prefab's local transform relative to the placeholder.
        /// Storing the transform in curPosition.Island lets the next RefreshIslands destroy it.
        /// </summary>
        private void SpawnIsland(IslandResources resources, IslandPlaceholder curPosition, int i, int numIslands, ICatalogItem item)
        {
            GameObject island = Instantiate(resources.IslandPrefab);
            HubIslandRenderer renderer = island.GetComponent<HubIslandRenderer>();

            island.transform.SetParent(curPosition.Placeholder, false);
            island.transform.SetAsFirstSibling();
            curPosition.Island = island.transform;

            // Spreads islands evenly over 0..1: with 4 islands the positions are 0, 1/3, 2/3 and
            // 1. A single island sits at 0.
            renderer.SetData(numIslands > 1 ? i / (numIslands - 1f) : 0f, i, item, curPosition.DefaultClouds, curPosition.BrandedClouds, resources);
            // Appended in placeholder order, so an island's index in _Islands equals its
            // RenderIndex and its placeholder index, which RenderIslands relies on.
            _Islands.Add(renderer);
        }

        private List<HubIslandRenderer> _Islands;

        public void UpdateClosestIslands(float curScrollPos)
        {
            HubIslandRenderer selected = this.FindClosetIslandInScroller(curScrollPos);
            RenderIslands(selected);
        }

        private void RenderIslands(HubIslandRenderer selected)
        {
            // Does nothing until islands exist and a selection is given.
            if (selected == null || _Islands == null || _Islands.Count == 0)
            {
                return;
            }

            int numberOfNeighbours = ISLANDS_TO_SHOW_EACH_SIDE;
            if (!HubNavigatorStore.IntroAlreadySeen)
            {
                numberOfNeighbours = ISLANDS_TO_SHOW_EACH_SIDE_INTRO_ANIM;
            }

            for (int i = 0; i < _Islands.Count; i++)
            {
                // Strict bounds give a window of numberOfNeighbours minus one on each side. For
                // example, RenderIndex 5 with 3 neighbours activates indices 3 to 7; with 4
                // neighbours it activates 2 to 8.
                bool activate = (i > (selected.RenderIndex - numberOfNeighbours)) &&
                    (i < (selected.RenderIndex + numberOfNeighbours));

                // Only the inner Placeholder transform is toggled, leaving the IslandPlaceholder
                // object itself active.
                _IslandPositions[i].Placeholder.gameObject.SetActive(activate);
            }
        }

        /// <summary>
        /// Scans linearly for the smallest distance between an island's ScrollPos and the given
        /// position. The strict comparison keeps the earlier island on ties: with 4 islands at 0,
        /// 1/3, 2/3 and 1 and a position of 0.5, index 1 wins. Returns null for an empty list.
        /// </summary>
        private HubIslandRenderer FindClosetIslandInScroller(float scrollerPos)
        {
            float prevDistance = float.MaxValue;
            HubIslandRenderer island = null;
            foreach (HubIslandRenderer curIsland in _Islands)
            {
                float distFromCur = Mathf.Abs(curIsland.ScrollPos - scrollerPos);
                if (distFromCur < prevDistance)
                {
                    island = curIsland;
                    prevDistance = distFromCur;
                }
            }
            return island;
        }
    }

}
