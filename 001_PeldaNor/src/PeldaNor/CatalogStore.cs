/*
 * Keeps the current catalog in static properties, refreshes it from a remote service and works out
 * which items are still new to the user. Start waits for ContentManager to initialize, opens the
 * new-content database, loads a stored or bundled catalog synchronously and then starts a fetch.
 * Several dispatched actions restart that fetch, with only one fetch coroutine tracked at a time.
 * A successful fetch replaces the catalog, writes it to the local database and recomputes
 * NewContent. Opening an item records it as viewed on disk and recomputes NewContent as well.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using PeldaNor.NewContent;
using UnityEngine;
namespace PeldaNor
{
    public class CatalogStore : FluxBaseMonoBehaviourPersistentStore<CatalogStore>
    {
        public override int FluxStoreID => 0;
        public override IFluxDispatcher Dispatcher => FluxDispatcher<MKDispatcher>.Instance;

        /// <summary>
        /// Becomes true once LoadCatalogFromDB has set a catalog; Start clears it just before that
        /// synchronous call.
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// Static, so code can read the latest catalog without a store reference. SetCatalog
        /// rebuilds VideoCatalog from it every time.
        /// </summary>
        public static Catalog Catalog { get; private set; }
        public static VideoCatalog VideoCatalog { get; private set; }
        public List<SectionData> NewContent { get; private set; }

        public bool HasNewData => NewContent != null && NewContent.Count > 0;

        /// <summary>
        /// Handle of the running fetch, kept so a new request can stop the previous one first.
        /// </summary>
        private Coroutine _CatalogFetcher;
        private NewContentDatabase _NewContentDb;

        IEnumerator Start()
        {
            while (!ContentManager.HasInstance || !ContentManager.Instance.Initialized)
            {
                yield return null;
            }
            InitializeDatabase();
            IsReady = false;
            LoadCatalogFromDB();
            _CatalogFetcher = StartCoroutine(FetchCatalogData(false));
        }

        /// <summary>
        /// A country change passes true, so the next request sends timestamp 0 instead of the
        /// timestamp of the catalog already held. A change in internet availability restarts the
        /// fetch only when InternetChecker reports a connection.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is MKCatalogFailedToFetchFromServer)
            {
                Debug.LogError("Failed to fetch remote catalog with error ");
                return;
            }

            if (action is MKUserCountryChanged || action is MK_USR_UPD_GUEST_COUNTRY)
            {
                if (_CatalogFetcher != null)
                {
                    StopCoroutine(_CatalogFetcher);
                }
                _CatalogFetcher = StartCoroutine(FetchCatalogData(true));
            }
            else if (action is MKInternetAvailabilityChanged)
            {
                if (InternetChecker.Instance.HasInternet)
                {
                    if (_CatalogFetcher != null)
                    {
                        StopCoroutine(_CatalogFetcher);
                    }
                    _CatalogFetcher = StartCoroutine(FetchCatalogData(false));
                }
            }
            else if (action is MKAppResumedBackground)
            {
                if (_CatalogFetcher != null)
                {
                    StopCoroutine(_CatalogFetcher);
                }
                _CatalogFetcher = StartCoroutine(FetchCatalogData(false));
            }
            else if (action is MKHubOpenContent openContent)
            {
                // The item is marked, the viewed list is saved to disk, and only then is
                // NewContent recomputed, so the opened item drops out of it at once.
                int itemId = openContent.Item.ID;
                _NewContentDb.MarkItemViewed(itemId);
                _NewContentDb.SaveToDisk();

                UpdateNewItems();
            }
        }

        public bool IsItemNewContent(int id)
        {
            if (NewContent == null || NewContent.Count == 0)
            {
                return false;
            }

            // Scans the items of every section for a matching id.
            return NewContent
                .SelectMany(section => section.Items)
                .Any(item => item.ID == id);
        }

        public void ForceCatalogUpdate(bool countryChanged = false)
        {
            if (_CatalogFetcher != null)
            {
                StopCoroutine(_CatalogFetcher);
            }

            _CatalogFetcher = StartCoroutine(FetchCatalogData(countryChanged));
        }

        /// <summary>
        /// Depth-first search by the decimal text of each ID: a container's descendants are
        /// searched before its later siblings, and the first match wins. For example, "7" matches
        /// an item with ID 7, but "07" matches nothing because ToString adds no leading zeros.
        /// Catalog must already be set.
        /// </summary>
        public ICatalogItem GetCatalogItemById(string id)
        {
            foreach (var item in Catalog.CatalogItems)
            {
                if (item.ID.ToString() == id)
                {
                    return item;
                }

                if (item is CatalogContainer container)
                {
                    var catalogItem = GetCatalogItemInContainer(id, container);
                    if (catalogItem != null)
                    {
                        return catalogItem;
                    }
                }
            }

            return null;
        }
        
        private ICatalogItem GetCatalogItemInContainer(string id, CatalogContainer container)
        {
            foreach (var item in container.CatalogItems)
            {
                if (item.ID.ToString() == id)
                {
                    return item;
                }

                if (item is CatalogContainer innerContainer)
                {
                    var catalogItem = GetCatalogItemInContainer(id, innerContainer);
                    if (catalogItem != null)
                    {
                        return catalogItem;
                    }
                }
            }

            return null;
        }
        
        private void LoadCatalogFromDB()
        {
            var user = UserManagerStore.Instance.CurrentUser;
            var dbCatalog = UnitySingleton<DBManager>.Instance.GetDBCatalog(user);
            // When the database holds no catalog for this user, the bundled fallback asset is
            // parsed instead, so a catalog is still set.
            Catalog dbCatalogParsed = dbCatalog != null
                ? new Catalog(dbCatalog.json, new Locale(dbCatalog.locale))
                : CatalogContainerFallback.Instance.GetFallbackCatalog().GetCatalog();
            SetCatalog(dbCatalogParsed, remote: true);
            IsReady = true;
        }

        private void SetCatalog(Catalog catalog, bool remote = true)
        {
            Catalog = catalog;
            VideoCatalog = new VideoCatalog(Catalog);

            // Content availability is refreshed before the MKCatalogRefresh event is emitted.
            ContentManager.Instance.RefreshContentInfoAvailability(Catalog.CatalogItems);

            EmitChanges(new MKCatalogRefresh());
        }
        
        private IEnumerator FetchCatalogData(bool countryChanged)
        {
            // A fetch can start (on the first internet check) before Start's wait is over.
            while (!ContentManager.HasInstance || !ContentManager.Instance.Initialized) yield return null;
            // Sends timestamp 0 when no catalog is held or the country changed; otherwise it sends
            // the timestamp of the held catalog.
            int catalogTimestamp = 0;
            User user = UserManagerStore.Instance.CurrentUser;

            if (Catalog != null && !countryChanged)
            {
                catalogTimestamp = Catalog.TimeStamp;
            }

            var catalogRequest = new SvGetCatalog(user, catalogTimestamp);
            var task = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(catalogRequest));
            yield return task.coroutine;

            var response = task.Value;

            // A response other than 200, or a body that parses to no items, leaves the current
            // catalog as it is. UpdateNewItems runs after SetCatalog, so it reads the new catalog.
            if (response.ResponseCode == 200)
            {
                Catalog fetchedCatalog = new Catalog(response.Body, user.Locale);
                if (fetchedCatalog.CatalogItems != null && fetchedCatalog.CatalogItems.Count > 0)
                {
                    SetCatalog(fetchedCatalog);
                    UnitySingleton<DBManager>.Instance.UpdateLocalCatalog(fetchedCatalog, response.Body);
                    UpdateNewItems();
                    EmitChanges(new MKCatalogRefresh());
                }
            }

            // Reached only when the coroutine runs to its end. Every caller that stops a fetch
            // stores the new handle immediately afterwards.
            _CatalogFetcher = null;
        }

        private void InitializeDatabase()
        {
            // An existing database is loaded from disk. Otherwise a new one is created and written
            // straight away.
            string path = StoragePathProvider.GetStorageDirectoryPath(ContentType.Hub);
            _NewContentDb = new NewContentDatabase(path);
            if (_NewContentDb.StorageExistsInDisk)
            {
                _NewContentDb.LoadFromDisk();
            }
            else
            {
                _NewContentDb.CreateDatabase();
                _NewContentDb.SaveToDisk();
            }
        }
        
        private void UpdateNewItems()
        {
            // Reopens the database if it was never opened or its storage is missing from disk, so
            // ViewedItems can be read below.
            if (_NewContentDb == null || !_NewContentDb.StorageExistsInDisk)
            {
                InitializeDatabase();
            }
            var allCatalogItems = CatalogHelper.GetCatalogAllData(Catalog);
            NewContent = CatalogHelper.GetCatalogNewData(allCatalogItems, _NewContentDb.ViewedItems);
            EmitChanges(new MKCatalogNewContentUpdated());
        }
    }
}
