/*
 * Tracks each piece of content listed in a serialized database and decides whether it can be
 * opened. It downloads newer bundles for that content and supplies the host-side callbacks that
 * MKExternalInterface exposes to loaded content. Startup runs as a coroutine in this order:
 * migrate old folders, load the asset-bundle manifest, merge the static database with persisted
 * install records, prune unknown files, then fetch remote version data and the country list, using
 * DB-cached copies when offline. Only after that are the delegates bound and Initialized set.
 * _ContentList, the persisted InstalledContent map and _ContentTypes share the same ContentInfo
 * objects, so state, version and path changes made through one are visible through the others and
 * are written by _PersistedData.Save. Opening goes through GetState and ends in an MK_OPEN_CONTENT
 * dispatch; updating goes through DownloadContent, which polls a per-type cancel flag.
 */
using AssetBundles;
using FluxUnity;
using MKExternal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// Every static helper below goes through UnitySingleton&lt;ContentManager&gt;.Instance, so
    /// those helpers read and change the live instance's _ContentList rather than any static state.
    /// </summary>
    public class ContentManager : UnitySingleton<ContentManager>
    {
        #region Inspector

        /// <summary>
        /// Wrapped into ContentHubContentInfo at startup with the Hub persistent directory; it is
        /// not part of _ContentDB, so it never enters _ContentList and cannot be opened or updated
        /// through OpenContent or UpdateContent.
        /// </summary>
        [SerializeField]
        private StaticContentInfo _ContentHubInfo;
        /// <summary>
        /// Drives the _ContentList build, the folder migration and the pruning in ClearOldContent;
        /// files and folders that match nothing in this database are deleted at startup.
        /// </summary>
        [SerializeField]
        private StaticContentDatabase _ContentDB;

        #endregion

        #region Region

        /// <summary>
        /// FolderName and FileName locate the persisted install records; FolderName is also the tag
        /// used for the migration exception reports.
        /// </summary>
        private const string FolderName = "ContentManager";
        private const string FileName = "ContentData";
        /// <summary>
        /// LastRemoteData and LastCountryList are the DB setting keys holding the last server JSON
        /// that was received, read back when the device is offline or the request fails.
        /// </summary>
        private const string LastRemoteData = "CMRemote";
        private const string LastCountryList = "country_list";

        /// <summary>
        /// SaveChildDrawing compares its token argument against this exact string and drops the
        /// call on any mismatch.
        /// </summary>
        private const string ChildDrawingToken = "#312!$%tk_";

        /// <summary>
        /// Keyed by ContentType with one ContentInfo per type; Dictionary.Add in AsyncInitialize
        /// throws if the database lists the same type twice.
        /// </summary>
        private Dictionary<ContentType, ContentInfo> _ContentList;
        private ContentPersistedData _PersistedData;
        private RemoteContent _RemoteContentVersions;
        private ContentCountries _CountryList;
        /// <summary>
        /// Created lazily by UpdateContent and polled every frame by DownloadContent; a true value
        /// aborts the running download for that type.
        /// </summary>
        private Dictionary<ContentType, bool> _CancelDownload;
        /// <summary>
        /// Reads through to the persisted data, so entries added here in AsyncInitialize are stored
        /// when _PersistedData.Save runs.
        /// </summary>
        private Dictionary<int, ContentInfo> _ContentListByID
        {
            get
            {
                return _PersistedData.InstalledContent;
            }
        }
        /// <summary>
        /// Reverse map from content ID to type used by GetContentType; Add throws on a duplicate
        /// ContentID in the database.
        /// </summary>
        private Dictionary<int, ContentType> _ContentTypes;

        #endregion

        #region Properties

        /// <summary>
        /// Both paths end with a slash, so bundle file paths are built by plain concatenation, e.g.
        /// ContentSavePath + "mybundle".
        /// </summary>
        public string ContentSavePath { get; private set; }
        public string ContentStaticPath { get; private set; }
        public ContentInfo ContentHubContentInfo { get; private set; }
        /// <summary>
        /// Becomes true only at the very end of AsyncInitialize; until then _ContentList is null,
        /// and methods that index it, such as GetState and OpenContent, would throw.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// True once remote version data is loaded, whether from the server or from the DB cache,
        /// so it does not mean the data is fresh.
        /// </summary>
        public bool RemoteContentUpdated
        {
            get
            {
                return _RemoteContentVersions != null;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Initialization spans several frames because of the network and manifest waits, so
        /// Initialized stays false after this returns.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            StartCoroutine(AsyncInitialize());
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initialize the entire set of content data that needs to be cached on the device
        /// </summary>
        private IEnumerator AsyncInitialize()
        {
            // Runs before anything else so that migrated folders already sit under
            // ContentManager/<type>/ when ClearOldContent prunes that directory by type name.
            TempFixFolders();
            Debug.LogError("Initializing Content manager");

            _ContentTypes = new Dictionary<int, ContentType>();

            // Example: with persistentDataPath "/data" this yields
            // "/data/<AssetBundlesFolder>/<platform>/", which holds downloaded bundles; the static
            // path below holds the bundles shipped in streaming assets.
            ContentSavePath = Application.persistentDataPath + "/" + MKConstants.AssetBundlesFolder + "/" + Utility.GetPlatformName() + "/";
            ContentStaticPath = Application.streamingAssetsPath + "/" + MKConstants.AssetBundlesFolder + "/" + Utility.GetPlatformName() + "/";

            // The manifest is loaded from the shipped bundles; SetDynamicAssetPath switches the
            // source to the download folder later.
            AssetBundleManager.SetSourceAssetBundleURL(ContentStaticPath);
            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();

            // Initialize can return no operation, in which case nothing is awaited here.
            if (request != null)
                yield return StartCoroutine(request);

            Debug.LogError("AssetBundleManager initialized");

            // Needed before ClearOldContent, because Directory.GetFiles throws when the folder
            // does not exist; CreateDirectory does nothing if it is already there.
            Directory.CreateDirectory(ContentSavePath);

            ContentHubContentInfo = new ContentInfo(_ContentHubInfo, GetPersistentDir(ContentType.Hub));

            // The loaded object backs _ContentListByID, so install records from earlier runs are
            // available to the merge loop below.
            _PersistedData = PersistentDataHelper<ContentPersistedData>.Load(FolderName, FileName);

            _ContentList = new Dictionary<ContentType, ContentInfo>();

            // A persisted record is reused and re-initialized with the current static info, so its
            // downloaded asset version and file path carry over. Example: ID 7 installed in an
            // earlier run keeps its record, while a new ID 9 gets a fresh ContentInfo that is
            // registered in both maps.
            foreach(StaticContentInfo sct in _ContentDB.Database)
            {
                ContentInfo cInfo;
                string fileSavePath = GetPersistentDir(sct.ContentType);

                if (_ContentListByID.ContainsKey(sct.ContentID))
                {
                    cInfo = _ContentListByID[sct.ContentID];
                    cInfo.Initialize(sct, fileSavePath);
                    _ContentList.Add(sct.ContentType, cInfo);
                }else
                {
                    cInfo = new ContentInfo(sct, fileSavePath);
                    _ContentList.Add(sct.ContentType, cInfo);
                    _ContentListByID.Add(sct.ContentID, cInfo);
                }

                _ContentTypes.Add(cInfo.ContentID, cInfo.ContentType);
            }
            // Saves immediately so records created in the loop above persist even if startup stops
            // later.
            _PersistedData.Save();
            // Runs after _ContentList is built so it sees the full database; it removes bundle
            // files and content folders that match no database entry.
            ClearOldContent();
            Debug.LogError("Getting RemoteContentInfo");
            // Online, GetRemoteContentInfo also falls back to the cache on a non-200 response.
            // Offline with no cache, _RemoteContentVersions stays null and downloadable content
            // reports Unavailable.
            if (UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                yield return GetRemoteContentInfo();
            }
            else
            {
                var remoteSetting = UnitySingleton<DBManager>.Instance.GetSetting(LastRemoteData);

                if (remoteSetting != null)
                {
                    Debug.Log("Using previous saved content manager info");
                    _RemoteContentVersions = JsonUtility.FromJson<RemoteContent>(remoteSetting.Value);
                }
            }

            // Same online and cache pattern for countries; if neither source works, _CountryList
            // stays null and GetAppContext passes the raw CountryID as the country code.
            if (UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                yield return GetCountryList();
            }
            else
            {
                var countryListSetting = UnitySingleton<DBManager>.Instance.GetSetting(LastCountryList);

                if (countryListSetting != null)
                {
                    UpdateCountryList(countryListSetting.Value);
                }
                else
                {
                    Debug.LogError("Failed to load country list from DB.");
                }
            }

            #region External Interfaces
            // Binds the manager's methods as delegates on the external interface before
            // Initialized is set, so content opened afterwards can call back into the host.
            var mkei = MKExternalInterface.Instance;
            mkei.UseStars = UseStars;
            mkei.AddStars = AddStars;
            mkei.GetStars = GetStars;
            mkei.GetAppContext = GetAppContext;
            mkei.TrackAnalyticsEvent = TrackAnalyticsEvent;
            mkei.TrackAnalyticsScreen = TrackAnalyticsScreen;
            mkei.CloseExternalApp = CloseExternalContent;
            mkei.OpenAvatar = OpenAvatarRenderer;
            mkei.CloseAvatar = CloseAvatarRenderer;
            mkei.AddStarsAvatar = AddStarsAvatar;
            mkei.UseStarsAvatar = UseStarsAvatar;
            mkei.PingAvatarStars = PingAvatarStars;
            mkei.IsAvatarShowing = IsAvatarShowing;
            mkei.CloseAndUnloadAvatar = CloseAndUnloadAvatar;
            mkei.OpenScene = OpenScene;
            mkei.ClearMemory = ClearMemory;
            mkei.GetLocalizedString = GetLocalizedString;
            mkei.LoadResource = LoadResource;
            mkei.LoadResourceAsync = LoadResourceAsync;
            mkei.DownloadResource = DownloadResource;
            mkei.ToggleLoadingSpinner = ToggleTransitionHandler;
            mkei.OpenCrazyFriends = OpenCrazyFriends;
            mkei.OpenPlanet = OpenPlanet;
            mkei.OpenDrawingMode = OpenDrawingMode;
            mkei.SaveImageToGallery = SaveImageToGalley;
            mkei.GetAlbumStoragePath = GetAlbumStoragePath;
            mkei.SaveDrawing = SaveChildDrawing;
            mkei.GetDrawings = GetChildDrawings;
            #endregion

            Initialized = true;
        }

        /// <summary>
        /// Moves each database type's old persistentDataPath/&lt;type&gt; folder into
        /// ContentManager/&lt;type&gt;/. The try is per item, so one failing type does not stop the
        /// others; failures are reported and startup continues.
        /// </summary>
        private void TempFixFolders()
        {
            foreach (var content in _ContentDB.Database)
            {
                var oldDir = Application.persistentDataPath + "/" + content.ContentType;

                try
                {
                    // For IxraDor only the old AssetsBundle subfolder is deleted; its other
                    // files stay where they are.
                    if (content.ContentType == ContentType.IxraDor)
                    {
                        // For this type only the AssetsBundle subfolder is removed, and nothing is
                        // moved.
                        var ixraDorBundlePath = System.IO.Path.Combine(oldDir, "AssetsBundle");
                        if (Directory.Exists(ixraDorBundlePath))
                        {
                            DeleteDirectory(ixraDorBundlePath);
                        }
                    }
                    else if (content.ContentType == ContentType.AngryBirds || content.ContentType == ContentType.Emoji)
                    {
                        // The old folders for these two types are left untouched.
                        continue;
                    }
                    else if (Directory.Exists(oldDir))
                    {
                        // Example: persistentDataPath/Planet is moved to
                        // persistentDataPath/ContentManager/Planet/.
                        var newDir = GetPersistentDir(content.ContentType);
                        Debug.LogError("Moving " + oldDir + " to " + newDir + " for content " + content.ContentType);
                        MoveDirectory(oldDir, newDir);
                    }
                }
                catch (Exception e)
                {
                    CrashlyticsThreadSafe.RecordCustomException(FolderName, "Migrating old content files from persistent data. " + e.Message, e.StackTrace);
                }
            }

            // The three shared legacy folders are handled in one try, so an exception in one of
            // them skips the ones after it.
            try
            {
                if (Directory.Exists(Application.persistentDataPath + "/planet"))
                {
                    var subDirs = Directory.GetDirectories(UnityEngine.Application.persistentDataPath + "/planet");

                    foreach (var dir in subDirs)
                    {
                        var folderName = new DirectoryInfo(dir).Name;
                        // Each subfolder keeps its name under the target type folder, e.g.
                        // planet/abc moves into the Planet persistent directory as abc.
                        MoveDirectory(dir, GetPersistentDir(ContentType.Planet) + "/" + folderName);
                    }
                    // Files lying directly in the legacy folder, outside any subfolder, are
                    // deleted here rather than moved.
                    DeleteDirectory(Application.persistentDataPath + "/planet");
                }

                if (Directory.Exists(Application.persistentDataPath + "/story_makers"))
                {
                    var subDirs = Directory.GetDirectories(UnityEngine.Application.persistentDataPath + "/story_makers");

                    foreach (var dir in subDirs)
                    {
                        var folderName = new DirectoryInfo(dir).Name;
                        MoveDirectory(dir, GetPersistentDir(ContentType.StoryMaker) + "/" + folderName);
                    }
                    DeleteDirectory(Application.persistentDataPath + "/story_makers");
                }

                if (Directory.Exists(Application.persistentDataPath + "/video"))
                {
                    var subDirs = Directory.GetDirectories(UnityEngine.Application.persistentDataPath + "/video");

                    foreach (var dir in subDirs)
                    {
                        var folderName = new DirectoryInfo(dir).Name;
                        MoveDirectory(dir, GetPersistentDir(ContentType.UserManager) + "/" + folderName);
                    }
                    DeleteDirectory(Application.persistentDataPath + "/video");
                }
            }
            catch (Exception e)
            {
                CrashlyticsThreadSafe.RecordCustomException(FolderName, "Migrating old app files from persistent data. " + e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Groups every file by its directory and maps each directory to the target by replacing
        /// the source text with the target text. Existing target files are overwritten, then the
        /// source tree is deleted. Example: "/a/old/x/f.bin" becomes "/a/new/x/f.bin". Empty
        /// subfolders are not recreated.
        /// </summary>
        public static void MoveDirectory(string source, string target)
        {
            // Only trailing backslashes and spaces are trimmed, so the replacement matches when
            // source and the enumerated paths share the same form.
            var sourcePath = source.TrimEnd('\\', ' ');
            var targetPath = target.TrimEnd('\\', ' ');

            var files = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories).GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in files)
            {
                var targetFolder = folder.Key.Replace(sourcePath, targetPath);
                Directory.CreateDirectory(targetFolder);

                foreach (var file in folder)
                {
                    var targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    // File.Move throws when the destination exists, so an older copy is deleted
                    // first.
                    if (File.Exists(targetFile)) File.Delete(targetFile);
                    File.Move(file, targetFile);
                }
            }

            // Recursive delete of the now file-less source tree, using the untrimmed argument.
            Directory.Delete(source, true);
        }

        /// <summary>
        /// Depth-first: files are reset to Normal attributes so read-only ones can be deleted, then
        /// subfolders are emptied, so the final non-recursive Directory.Delete finds the folder
        /// empty.
        /// </summary>
        public static void DeleteDirectory(string target)
        {
            var files = Directory.GetFiles(target);
            var dirs = Directory.GetDirectories(target);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target, false);
        }

        /// <summary>
        /// Every time the app goes through this method, it will erase the bundles that are no longer in our database
        /// This way, we automatically clean up outdated content
        /// </summary>
        private void ClearOldContent()
        {
            //Deleting of unknown content files
            foreach (var file in Directory.GetFiles(ContentSavePath).Where(file => !_ContentDB.Database.Any(c => file.Contains(c.BundleName))))
            {
                // A file is kept when its path contains any database BundleName as a substring.
                // Example: "x_resources.manifest" survives when "x" is a bundle name, so the
                // manifests and resource bundles of known content are preserved.
                File.Delete(file);
            }

            //Deleting of unknown aplications folders
            string localContentsDir = Application.persistentDataPath + "/ContentManager/";

            // The next loop works the same way: a content folder is kept when its path contains
            // any content type name as a substring, and all others are deleted recursively.
            UnityEngine.Debug.Log("[ContentManager] Content Save Path: " + localContentsDir);

            foreach (var dir in Directory.GetDirectories(localContentsDir).Where(dir => !_ContentDB.Database.Any(cn => dir.Contains(cn.ContentType.ToString()))))
            {
                UnityEngine.Debug.Log("Deleting unknown directory found: " +  dir);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A null or empty catalog leaves every availability flag unchanged. Otherwise
        /// AlwaysAvailable content is forced available, and each other item is available only if
        /// its ID appears anywhere in the catalog tree; GetState reads this flag before anything
        /// else.
        /// </summary>
        public void RefreshContentInfoAvailability(List<ICatalogItem> cItems)
        {
            if (cItems == null || cItems.Count == 0) return;

            foreach (var contentKey in _ContentList)
            {
                var contentInfo = contentKey.Value;
                if (contentInfo.AlwaysAvailable)
                    contentInfo.AvailableForActiveCountry = true;
                else
                {
                    bool result = FindIdByContentType(contentInfo.ContentID, cItems);

                    contentInfo.AvailableForActiveCountry = result;
                }
            }
        }

        /// <summary>
        /// Depth-first search that descends into containers before testing the item itself and
        /// returns on the first match. Example: ID 5 nested two containers deep is found and
        /// returns true.
        /// </summary>
        private bool FindIdByContentType(int id, List<ICatalogItem> items)
        {
            foreach (ICatalogItem item in items)
            {
                if (item is CatalogContainer)
                {
                    var cContainer = (CatalogContainer)item;
                    bool result = FindIdByContentType(id, cContainer.CatalogItems);

                    if (result) return result;
                }

                if (item is CatalogContent)
                {
                    if (((CatalogContent)item).ContentID == id) return true;
                }
            }

            return false;
        }

        public ContentType? GetContentType(int contentID)
        {
            // Stays null when the ID is not in the database, so callers must check HasValue.
            ContentType? contentType = null;
            if (_ContentTypes.ContainsKey(contentID))
            {
                contentType = _ContentTypes[contentID];
            }

            return contentType;
        }

        /// <summary>
        /// Returns the screen name we should check when using deeplinks
        /// </summary>
        public string GetContentDefaultScreenName(ContentType c)
        {
            // Scans the dictionary for the key; returns an empty string when the type was not in
            // the database.
            foreach (var contentKey in _ContentList)
            {
                if (contentKey.Key == c)
                {
                    return contentKey.Value.DefaultScreenName;
                }
            }

            return string.Empty;
        }

        #endregion

        #region Info

        /// <summary>
        /// On a 200 response the body is both parsed and cached under LastRemoteData. On any other
        /// code the last cached JSON is used, and if none exists _RemoteContentVersions stays as it
        /// was.
        /// </summary>
        private IEnumerator GetRemoteContentInfo()
        {
            IServiceRequest request = new SvGetContentManager();

            // request.Body is read after the service coroutine finishes, so the parsed data comes
            // from the same request object passed in.
            var routine = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(request));

            yield return routine.coroutine;

            if (routine.Value.ResponseCode == 200)
            {
                _RemoteContentVersions = JsonUtility.FromJson<RemoteContent>(request.Body);
                UnitySingleton<DBManager>.Instance.AddSetting(LastRemoteData, request.Body);

                Debug.Log("Successfully downloaded content manager info");
            }
            else
            {
                var remoteSetting = UnitySingleton<DBManager>.Instance.GetSetting(LastRemoteData);

                if (remoteSetting != null)
                {
                    Debug.Log("Using previous saved content manager info");
                    _RemoteContentVersions = JsonUtility.FromJson<RemoteContent>(remoteSetting.Value);
                }
                else
                {
                    Debug.LogError("Failed to download content manager info");
                }
            }
        }

        /// <summary>
        /// On failure the previous _CountryList is left unchanged and nothing is written to the
        /// cache.
        /// </summary>
        private IEnumerator GetCountryList()
        {
            IServiceRequest request = new SvCountryList();

            var routine = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(request));

            yield return routine.coroutine;

            if (routine.Value.ResponseCode == 200)
            {
                UpdateCountryList(request.Body, true);

                Debug.Log("Successfully downloaded country list");
            }else
            {
                Debug.Log("Failed to download country info");
            }
        }

        /// <summary>
        /// Rebuilds the list from result.countries. Each string field is turned into text, its
        /// quotes are replaced by spaces and all whitespace is removed. Example: "\"US\"" becomes
        /// "US" and the iso becomes "us", while a name "United States" becomes "UnitedStates". The
        /// JSON is cached only when overrideData is true, i.e. when it came from the server.
        /// </summary>
        private void UpdateCountryList(string json, bool overrideData = false)
        {
            _CountryList = new ContentCountries();
            _CountryList.Countries = new List<ContentCountry>();

            var jsonCountries = SimpleJSON.JSON.Parse(json);
            var rowsArray = jsonCountries["result"]["countries"].AsArray;

            // When the array is missing, the list is left empty but non-null, and GetAppContext
            // then falls back to the raw CountryID because Count is 0.
            if (rowsArray != null)
            {
                for (int i = 0; i < rowsArray.Count; i++)
                {
                    var result = rowsArray[i];
                    var id = result["id"].ToString().Replace('"', ' ').RemoveWhitespace();
                    var countryName = result["name"].ToString().Replace('"', ' ').RemoveWhitespace();
                    var sms = result["sms"].AsBool;
                    var iso = result["iso"].ToString().Replace('"', ' ').RemoveWhitespace();
                    _CountryList.Countries.Add(new ContentCountry() { Id = id, Name = countryName, Sms = sms, Iso = iso.ToLower() });
                }
            }

            if (overrideData)
                UnitySingleton<DBManager>.Instance.AddSetting(LastCountryList, json);
        }

        /// <summary>
        /// Example: ContentType.Planet gives "&lt;persistentDataPath&gt;/ContentManager/Planet/",
        /// the same layout that TempFixFolders migrates into and ClearOldContent prunes.
        /// </summary>
        public string GetPersistentDir(ContentType cType)
        {
            return Application.persistentDataPath + "/ContentManager/" + cType + "/";
        }

        /// <summary>
        /// Checks the static database only, not whether the content is installed or downloadable.
        /// </summary>
        public bool CheckIfContentInfoExists(int contentId)
        {
            return _ContentDB.Database.Count(x => x.ContentID == contentId) > 0;
        }
        #endregion
        #region External Interface

        #region Plugin
        private void OpenAvatarRenderer(UnityEngine.Events.UnityAction onShow, MonoBehaviour caller, string layerName, ScreenOrientation curOrientation)
        {
            // The coroutine runs on the caller, so it stops if the caller is disabled or destroyed
            // before the renderer appears.
            caller.StartCoroutine(ShowAvatarRenderer(onShow, caller, layerName, curOrientation));
        }

        /// <summary>
        /// Waits for the renderer instance, slides it in, then moves its canvas onto the named
        /// layer; in portrait the CanvasScaler is matched fully to width.
        /// </summary>
        IEnumerator ShowAvatarRenderer(UnityEngine.Events.UnityAction onShow, MonoBehaviour caller, string layerName, ScreenOrientation curOrientation)
        {
            var routine = caller.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());

            yield return routine.coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, onShow);
            AssetSingleton<AvatarFrameRenderer>.Instance.FrameCanvas.gameObject.layer = LayerMask.NameToLayer(layerName);

            if (curOrientation == ScreenOrientation.Portrait || curOrientation == ScreenOrientation.PortraitUpsideDown)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.FrameCanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
            }
        }

        /// <summary>
        /// Non-positive amounts are ignored. When the renderer exists, stars are added through its
        /// animated increment and saved on completion; otherwise the renderer is shown first and
        /// the stars are added to the child's progress directly.
        /// </summary>
        private void AddStarsAvatar(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityEngine.Events.UnityAction onComplete)
        {
            if (amount <= 0) return;

            if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.IncrementStars(amount, StarSource.Content, pos, () => {
                        onComplete?.Invoke();
                        AssetSingleton<AvatarFrameRenderer>.Instance.Save();
                    }
                );
            }
            else
            {
                caller.StartCoroutine(ShowAndAddStars(amount, pos, caller, onComplete));
            }
        }

        IEnumerator ShowAndAddStars(int amount, Vector3 pos, MonoBehaviour caller, UnityEngine.Events.UnityAction onComplete)
        {
            var routine = caller.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());

            yield return routine.coroutine;

            // The ping runs before the stars are added, inside the show callback, and onComplete
            // runs right after the progress update.
            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () => {
                AssetSingleton<AvatarFrameRenderer>.Instance.PingStarsCount();
                AddStars(amount, StarSource.Content.ToString());
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// When the renderer is already showing, stars are deducted from progress at once and
        /// onComplete fires immediately. Otherwise the renderer is shown and deducts them with its
        /// animated decrease, saving when that finishes.
        /// </summary>
        private void UseStarsAvatar(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityEngine.Events.UnityAction onComplete)
        {
            if (amount <= 0) return;

            if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.PingStarsCount();
                UseStars(amount, reason);
                onComplete?.Invoke();
            }
            else
            {
                caller.StartCoroutine(ShowAndUseStars(amount, pos, reason, caller, onComplete));
            }
        }

        IEnumerator ShowAndUseStars(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityEngine.Events.UnityAction onComplete)
        {
            var routine = caller.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());

            yield return routine.coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () => {
                AssetSingleton<AvatarFrameRenderer>.Instance.DecreaseStars(amount, reason, pos, () =>
                {
                    onComplete?.Invoke();
                    AssetSingleton<AvatarFrameRenderer>.Instance.Save();
                }
                );
            });
        }

        /// <summary>
        /// Does nothing when the avatar renderer has not been created.
        /// </summary>
        void PingAvatarStars()
        {
            if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.PingStarsCount();
            }
        }

        bool IsAvatarShowing()
        {
            return AssetSingleton<AvatarFrameRenderer>.IsInstanciated;
        }

        /// <summary>
        /// CloseAvatarRenderer unloads without hiding, whereas CloseAndUnloadAvatar below hides and
        /// then unloads; both do nothing when no renderer instance exists.
        /// </summary>
        private void CloseAvatarRenderer()
        {
            if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.Unload();
            }
        }

        private void CloseAndUnloadAvatar()
        {
            if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
            {
                AssetSingleton<AvatarFrameRenderer>.Instance.HideAndUnload();
            }
        }

        /// <summary>
        /// Scene loading is not done here; the dispatched action carries the scene name, finish
        /// callback and transition flag to whatever handles MKOpenContentScene.
        /// </summary>
        public void OpenScene(string sceneName, UnityEngine.Events.UnityAction onFinish = null, bool hideTransisitionAnimation=true)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenContentScene()
            {
                SceneName = sceneName,
                OnFinish = onFinish,
                HideTransisitionAnimation = hideTransisitionAnimation
            });
        }

        /// <summary>
        /// Unused assets are released first so that the garbage collection that follows can reclaim
        /// the memory they held.
        /// </summary>
        void ClearMemory()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Indexes _ContentList directly, so a type missing from the database throws
        /// KeyNotFoundException.
        /// </summary>
        public object GetPayload(ContentType cType)
        {
            return _ContentList[cType].Payload;
        }
        #endregion

        /// <summary>
        /// Clears the active content's QR code and payload and unloads its resource bundle,
        /// including any objects loaded from it. It then dispatches the return to the previous
        /// content even when no content is active.
        /// </summary>
        public static void CloseExternalContent()
        {
            var actContent = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent;

            if (actContent != null)
            {
                actContent.ActivatedQR = string.Empty;
                actContent.Payload = null;

                if (actContent.ResourceBundle != null)
                {
                    actContent.ResourceBundle.Unload(true);
                }
            }

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenPreviousContent());
        }

        /// <summary>
        /// The comparison is invariant and case-insensitive, and the first match in dictionary
        /// enumeration order wins; returns null when no content lists the code.
        /// </summary>
        public ContentType? GetTypeForQR(string code)
        {
            ContentType? cType = null;
            foreach (KeyValuePair<ContentType, ContentInfo> entry in _ContentList)
            {
                List<string> qrList = entry.Value.QRList;
                if (qrList != null && qrList.Count > 0)
                {
                    if (qrList.FindIndex(x => x.Equals(code, StringComparison.InvariantCultureIgnoreCase)) != -1)
                    {
                        cType = entry.Key;
                        return cType;
                    };
                }
            }
            return cType;
        }

        /// <summary>
        /// Fills the context from the current user and child, the active content and the device. If
        /// no content is active it throws after the earlier fields are filled, so callers get the
        /// exception rather than a partial context.
        /// </summary>
        MKAppContextData GetAppContext()
        {
            var context = new MKAppContextData();

            var child = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;

            context.ParentID = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.UserID;
            context.ChildAge = child.Age;
            context.ChildID = child.ChildID;
            context.ChildName = child.Avatar.Name;
            context.ChildPortrait = child.Avatar.ImgPortrait;
            context.Gender = child.Gender;
            context.LanguageCode = DeviceUtils.GetLanguageCode();
            context.DeviceUDID = DeviceUtils.GetUDID();
            context.Payload = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent?.Payload;

            // The country list maps the user's CountryID to a code only when the list is loaded
            // and non-empty; otherwise the raw ID is passed on.
            if (_CountryList?.Countries != null && _CountryList.Countries.Count > 0)
            {
                context.CountryCode = _CountryList.GetCountryCode(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID); 
            }
            else
            {
                context.CountryCode = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID;
            }

            var content = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent;
            if (content != null)
            {
                if (!string.IsNullOrEmpty(content.ActivatedQR))
                {
                    context.ScannedQRCode = content.ActivatedQR;
                }

                context.ContentSavePath = content.DirPath;
            }
            else
            {
                throw new Exception("GetAppContext - Current context is null");
            }

            return context;
        }

        /// <summary>
        /// GetStars, UseStars and AddStars forward to the current child's progress, so they act on
        /// whichever child is selected at call time.
        /// </summary>
        int GetStars()
        {
            return FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.GetStarCount();
        }

        void UseStars(int amount, string reason)
        {
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.UseStars(amount, reason);
        }

        void AddStars(int amount, string reason)
        {
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.AddStars(amount, reason);
        }

        void TrackAnalyticsEvent(string category, string action, string label, int? value)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction()
            {
                Event = new AnalyticsTrackEvent()
                {
                    Category = category,
                    Action = action,
                    Label = label,
                    Value = value
                }
            });
        }

        void TrackAnalyticsScreen(string screenName)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsScreenAction()
            {
                ScreenName = screenName
            });
        }

        string GetLocalizedString(string key, string langcode)
        {
            return UnitySingleton<MKLanguageManager>.Instance.GetTextValue(key, langcode);
        }

        void SaveImageToGalley(string imagePath)
        {
            DeviceUtils.SaveImageToGallery(imagePath);
        }

        string GetAlbumStoragePath (string albumName)
        {
            return DeviceUtils.GetAlbumStoragePath(albumName);
        }
        
        /// <summary>
        /// The coroutine runs on this manager, so it is not tied to the lifetime of the calling
        /// content.
        /// </summary>
        void LoadResourceAsync(string resourceName, UnityEngine.Events.UnityAction<UnityEngine.Object> onLoaded)
        {
            this.StartCoroutine(LoadResourceAsyncCR(resourceName, onLoaded));
        }

        /// <summary>
        /// Loads "&lt;BundleName&gt;_resources" from the streaming or download folder according to
        /// InStreamingAssets, then loads the named asset. It calls back with null when no content
        /// is active or the bundle fails to open.
        /// </summary>
        IEnumerator LoadResourceAsyncCR(string resourceName, UnityEngine.Events.UnityAction<UnityEngine.Object> onLoaded)
        {
            var actContent = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent;

            if (actContent == null)
            {
                onLoaded(null);
                yield break;
            }

            var actDir = "";

            if (actContent.InStreamingAssets)
            {
                actDir = ContentStaticPath;
            }
            else
            {
                actDir = ContentSavePath;
            }

            actDir = System.IO.Path.Combine(actDir, actContent.BundleName + "_resources");

            Debug.LogError("Trying to load resource '" + resourceName + "' from: " + actDir);

            AssetBundleCreateRequest bRequest = AssetBundle.LoadFromFileAsync(actDir);
            yield return bRequest;

            if (bRequest.assetBundle == null)
            {
                onLoaded(null);
                yield break;
            }

            AssetBundleRequest assetLoadRequest = bRequest.assetBundle.LoadAssetAsync(resourceName);
            yield return assetLoadRequest;

            onLoaded(assetLoadRequest.asset);
            // Unloading with false after the callback releases the bundle file but keeps the
            // returned asset alive.
            bRequest.assetBundle.Unload(false);
        }

        /// <summary>
        /// Unlike the async version, the opened resource bundle is kept on the active content and
        /// reused by later calls until CloseExternalContent unloads it; returns null when no
        /// content is active or the bundle cannot be opened.
        /// </summary>
        public UnityEngine.Object LoadResource(string resourceName)
        {
            var actContent = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent;

            if (actContent == null)
            {
                return null;
            }

            if (actContent.ResourceBundle == null)
            {
                var actDir = "";

                if (actContent.InStreamingAssets)
                {
                    actDir = ContentStaticPath;
                }
                else
                {
                    actDir = ContentSavePath;
                }

                actDir = System.IO.Path.Combine(actDir, actContent.BundleName + "_resources");

                Debug.LogError("Trying to load resource '" + resourceName + "' from: " + actDir);

                actContent.ResourceBundle = AssetBundle.LoadFromFile(actDir);
                if (actContent.ResourceBundle == null)
                {
                    return null;
                }
            }

            return actContent.ResourceBundle.LoadAsset(resourceName);
        }

        /// <summary>
        /// Returns whether the requested state was reached: true after showing means it is visible,
        /// and true after hiding means it is no longer showing.
        /// </summary>
        private bool ToggleTransitionHandler(bool isOn)
        {
            if (isOn)
            {
                UnitySingleton<MKSceneTransitionHandler>.Instance.Show();

                return UnitySingleton<MKSceneTransitionHandler>.Instance.IsShowing;
            }

            UnitySingleton<MKSceneTransitionHandler>.Instance.Hide();

            return UnitySingleton<MKSceneTransitionHandler>.Instance.IsShowing == false;
        }

        /// <summary>
        /// When offline this returns without invoking any of the callbacks, so callers waiting on
        /// one of them get no answer.
        /// </summary>
        private void DownloadResource(string url, MKExternal.ResourceType rType, MKExternal.ResourceCallback rCallback, MKExternal.FailureCallback fCallback, MKExternal.ProgressCallback pCallback) 
        {
            if (UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                UnitySingleton<PeldaNor.Cache.CacheManager>.Instance.LoadResource(url, rType, rCallback, fCallback, pCallback);
            }
        }

        //CHILD DRAWING SAVE
        void SaveChildDrawing(DrawingCategory cat, string drawingPath, string token)
        {
            // Any token that is not exactly ChildDrawingToken is logged and the drawing is not
            // saved.
            if(token != ChildDrawingToken)
            {
                Debug.LogError("Wrong token. Someone is trying to save a child drawing");
                return;
            }

            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.SaveChildDrawing(cat, drawingPath);
        }

        List<string> GetChildDrawings(DrawingCategory cat)
        {
            // Returns the current child's drawings for the category.
            return FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.GetChildDrawings(cat);
        }
        #endregion

        #region Open Content
        /// <summary>
        /// Each static opener follows the same pattern: check the state, dispatch any setup action,
        /// then call OpenContent. Any state other than Ready, including OutdatedAssetVersion,
        /// throws here, although OpenContent itself accepts outdated content.
        /// </summary>
        public static void OpenUserSettings()
        {
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.UserManager);

            if ( state == ContentState.Ready)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_MANAGER_SETUP());

                OpenContent(ContentType.UserManager);
            }else
            {
                throw new Exception("UserManager Bundle was not properly initialized: " + state);
            }
        }

        public static void OpenSurprisery()
        {
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.Surprisery);
            
            if (state == ContentState.Ready)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_SETUP());

                OpenContent(ContentType.Surprisery);
            }
            else
            {
                throw new Exception("Surprisery Bundle was not properly initialized: " + state);
            }
        }

        public static void OpenMachine()
        {
            // Uses the Surprisery bundle's state and opens it at MKConstants.MachineScene instead
            // of its entry scene.
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.Surprisery);

            if (state == ContentState.Ready)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_MACHINE_SETUP());

                OpenContent(ContentType.Surprisery, MKConstants.MachineScene);
            }
            else
            {
                throw new Exception("Surprisery Bundle was not properly initialized: " + state);
            }
        }

        public static void OpenCreator()
        {
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsMagic);

            if (state == ContentState.Ready)
            {
                OpenContent(ContentType.DrawingsMagic);
            }
            else
            {
                throw new Exception("Creator Bundle was not properly initialized: " + state);
            }
        }

        /// <summary>
        /// The three overloads only null-check and pass their argument as an untyped payload to
        /// DoOpenStoryPlayer, which stores it on the ContentInfo for GetPayload and GetAppContext.
        /// </summary>
        public static void OpenStoryPlayer(StoryPlayerParams spParams)
        {
            if (spParams == null) throw new Exception("StoryPlayer StoryPlayerParams cannot be null");
            DoOpenStoryPlayer(spParams);
        }

        public static void OpenStoryPlayer(CreateStory createStoryParams)
        {
            if (createStoryParams == null) throw new Exception("StoryPlayer CreateStory params cannot be null");
            DoOpenStoryPlayer(createStoryParams);
        }

        public static void OpenStoryPlayer(ReadCreatedStory readCreatedStoryParams)
        {
            if (readCreatedStoryParams == null) throw new Exception("StoryPlayer ReadCreatedStory params cannot be null");
            DoOpenStoryPlayer(readCreatedStoryParams);
        }

        static void DoOpenStoryPlayer(object payload)
        {
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.StoryPlayer);

            if (state == ContentState.Ready)
            {
                OpenContent(ContentType.StoryPlayer, payload: payload);
            }
            else
            {
                throw new Exception("StoryPlayer Bundle was not properly initialized: " + state);
            }
        }

        public static void OpenStoryMaker()
        {
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.StoryMaker);

            if (state == ContentState.Ready)
            {
                OpenContent(ContentType.StoryMaker);
            }
            else
            {
                throw new Exception("StoryMaker Bundle was not properly initialized: " + state);
            }
        }

        public static void OpenSurpriseryMinigame(SurpriseryMiniGameType sgType, PlaySurpriseryGameParameters cParams = null)
        {
            // Minigames is the default; only Bubblezor maps to its own content type.
            ContentType cType = ContentType.Minigames;

            switch (sgType)
            {
                case SurpriseryMiniGameType.Bubblezor:
                    cType = ContentType.Bubblezor;
                    break;
            }

            var state = UnitySingleton<ContentManager>.Instance.GetState(cType);

            if (state == ContentState.Ready)
            {
                OpenContent(cType, payload: cParams);
            }
            else
            {
                throw new Exception(cType + " Bundle was not properly initialized: " + state);
            }
        }

        public void OpenCrazyFriends()
        {
             // The device language code, lowercased, selects the story file; an unlisted language
             // keeps this default, which is the same value as the "en" case. The result goes
             // through OpenStoryPlayer, which throws if StoryPlayer is not Ready.
             string crUrl = "https://static.content-host.example/zips/uY1n8u3jpna06531dK9p6DxdcDaaXdpq/636611/1.0/story.json";

            switch (DeviceUtils.GetLanguageCode().ToLower())
            {
                case "en":
                    crUrl = "https://static.content-host.example/zips/uY1n8u3jpna06531dK9p6DxdcDaaXdpq/636611/1.0/story.json";
                    break;
                case "ar":
                    crUrl = "https://static.content-host.example/zips/GzmWRCRe6Ond4uhIh5IvY9isJLLXoH1M/380693/1.0/story.json";
                    break;
                case "fr":
                    crUrl = "https://static.content-host.example/zips/NXZrO1bXvrvNNqVwfsuIGCEJ5rFGhQ0m/120004/1.0/story.json";
                    break;
                case "de":
                    crUrl = "https://static.content-host.example/zips/Xbbzgnur1gRBSqYl15SCMJLE1GBmiMVz/212283/1.0/story.json";
                    break;
                case "it":
                    crUrl = "https://static.content-host.example/zips/FJmIwMyVFbUNftoqR5AGCE9Ix0hKT0CI/562148/1.0/story.json";
                    break;
                case "pl":
                    crUrl = "https://static.content-host.example/zips/LTeS0MpjvQswyfW73AcOJ2A7tt3hCvgx/364010/1.0/story.json";
                    break;
                case "pt":
                    crUrl = "https://static.content-host.example/zips/TCGfL3t6ehBlaam0YtJJptlhIjHX4NUu/717140/1.0/story.json";
                    break;
                case "ru":
                    crUrl = "https://static.content-host.example/zips/i0VtrGkQsMTAesv5H4b1OeB2M135xnNP/231375/1.0/story.json";
                    break;
                case "he":
                    crUrl = "https://static.content-host.example/zips/JjqTLI741QlcQ1teoM3qqIA0ZuCMAcbQ/705809/1.0/story.json";
                    break;
                case "ko":
                    crUrl = "https://static.content-host.example/zips/E38spFfYVa7oBHxuB2PTJRuG9gH9jg7M/441621/1.0/story.json";
                    break;
                case "id":
                    crUrl = "https://static.content-host.example/zips/Jazhb00uu2VDddXGcteMo1eId87LyABq/484698/1.0/story.json";
                    break;
                case "tr":
                    crUrl = "https://static.content-host.example/zips/DUh0Brfm7dUxMk0TITrxnYwa1EVAkf4A/707965/1.0/story.json";
                    break;
                case "cs":
                    crUrl = "https://static.content-host.example/zips/5mfyPv7gX2vxFXVKVuVwEPbMQGbFnCrI/139012/1.0/story.json";
                    break;
                case "es":
                    crUrl = "https://static.content-host.example/zips/Dz0TyGZS5Zl39M8CpsQlwPVhqLrIOOn3/769698/1.0/story.json";
                    break;
                case "zh":
                    crUrl = "https://static.content-host.example/zips/sukVeLKHKXYKkzLJeWwiezgp5QmMKonf/787138/1.0/story.json";
                    break;
            }

            OpenStoryPlayer(new StoryPlayerParams() { EnglishTitle = "Crazy Friends", SceneIndex = 0, StoryID = "5643", StoryURL = crUrl });
        }

        public void OpenPlanet()
        {
            // Unlike the static openers, this returns silently when Planet is not Ready.
            var state = UnitySingleton<ContentManager>.Instance.GetState(ContentType.Planet);

            if (state == ContentState.Ready)
            {
                OpenContent(ContentType.Planet);
            }
        }

        public void OpenDrawingMode(DrawingCategory dCat, string dName)
        {
            // The drawing name is passed as the payload argument. Categories not listed, and types
            // that are not Ready, do nothing.
            switch (dCat)
            {
                case DrawingCategory.Magic:
                    if (UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsMagic) == ContentState.Ready)
                        OpenContent(ContentType.DrawingsMagic, String.Empty, String.Empty, String.Empty, dName);
                    break;
                case DrawingCategory.Photo:
                    if (UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsPhoto) == ContentState.Ready)
                        OpenContent(ContentType.DrawingsPhoto, String.Empty, String.Empty, String.Empty, dName);
                    break;
                case DrawingCategory.Free:
                    if (UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsFree) == ContentState.Ready)
                        OpenContent(ContentType.DrawingsFree, String.Empty, String.Empty, String.Empty, dName);
                    break;
                case DrawingCategory.Animated:
                    if (UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsAnimated) == ContentState.Ready)
                        OpenContent(ContentType.DrawingsAnimated, String.Empty, String.Empty, String.Empty, dName);
                    break;
                case DrawingCategory.Physics:
                    if (UnitySingleton<ContentManager>.Instance.GetState(ContentType.DrawingsPhysics) == ContentState.Ready)
                        OpenContent(ContentType.DrawingsPhysics, String.Empty, String.Empty, String.Empty, dName);
                    break;
            }
        }

        /// <summary>
        /// Open the specified content
        /// </summary>
        /// <param name="sceneName">Leave null or empty to use the content's default entry scene</param>
        public static void OpenContent(ContentType cType, string sceneName=null, string screenLabel=null, string qrCode=null, object payload=null)
        {
            // Content types missing from the database throw rather than returning a state.
            if (!UnitySingleton<ContentManager>.Instance._ContentList.ContainsKey(cType))
            {
                throw new Exception("Tried to access non initialized content!");
            }

            ContentInfo cInfo = UnitySingleton<ContentManager>.Instance._ContentList[cType];

            // On devices reported as having 512 MB of RAM or less, content not flagged as
            // optimized for them is refused with a message box and an error log.
            if (DeviceUtils.HasMoreThan512MB() == false && cInfo.OptimizedFor512MbDevices == false)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", "Your device does not support this content.");
                CrashlyticsThreadSafe.LogError("Device could not open content because it has lass than 512m of system RAM.");
                return;
            }

            // The QR code is stored here so it stays on the ContentInfo even when opening is
            // delayed by the permission check; the instance OpenContent sets it again.
            cInfo.ActivatedQR = qrCode;

            // Falls back to computing the state via the private GetState, which applies the same
            // country and remote-data checks.
            if (cInfo.State == ContentState.NotInitialized)
            {
                Debug.LogError("Called open content before getting the state... Should be called before opening, but this will be allowed...");
                cInfo.State = UnitySingleton<ContentManager>.Instance.GetState(cInfo);
            }

            // Outdated content still opens with its current local assets; every other state
            // returns without any message.
            if (cInfo.State == ContentState.Ready || cInfo.State == ContentState.OutdatedAssetVersion)
            {
                cInfo.Payload = payload;

                // Permission-gated content opens through DelayedOpen once permitted. The message
                // key is passed only when DevicePermission is None, and null otherwise.
                if (cInfo.RequiresPermission)
                {
                    PeldaNorPermissions.RunIfPermitted(() => {
                            UnitySingleton<ContentManager>.Instance.StartCoroutine(UnitySingleton<ContentManager>.Instance.DelayedOpen(cInfo, sceneName, screenLabel, qrCode)); 
                        },
                        cInfo.DevicePermission,
                        cInfo.DevicePermission == DevicePermission.None ? "NO_CAMERA_AUTHORIZED" : null);
                }
                else
                {
                    UnitySingleton<ContentManager>.Instance.OpenContent(cInfo, sceneName, screenLabel, qrCode);
                }
            }
        }

        IEnumerator DelayedOpen(ContentInfo cInfo, string sceneName, string screenLabel, string qrCode=null)
        {
            // A one-second wait runs between the permission grant and the open dispatch.
            yield return new WaitForSeconds(1f);
            UnitySingleton<ContentManager>.Instance.OpenContent(cInfo, sceneName, screenLabel, qrCode);
        }

        /// <summary>
        /// Defaults the scene to the content's entry scene, so a null or empty sceneName from any
        /// caller opens the entry scene; the dispatch carries only the content and scene name.
        /// </summary>
        void OpenContent(ContentInfo cInfo, string sceneName, string screenLabel, string qrCode=null)
        {
            if (String.IsNullOrEmpty(sceneName))
            {
                sceneName = cInfo.EntrySceneName;
            }

            if (String.IsNullOrEmpty(screenLabel))
            {
                screenLabel = cInfo.ContentType.ToString();
            }
            cInfo.ActivatedQR = qrCode;
            Debug.LogError("Opening content: " + cInfo.ContentType);

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_OPEN_CONTENT()
            {
                Content = cInfo,
                SceneName = sceneName,
            });
        }
        #endregion

        #region Download


        /// <summary>
        /// Unknown types are logged and reported as Unavailable instead of throwing. The computed
        /// state is stored on the ContentInfo, which UpdateContent relies on later.
        /// </summary>
        public ContentState GetState(ContentType cType)
        {
            if (!_ContentList.ContainsKey(cType))
            {
                CrashlyticsThreadSafe.LogError( $"Tried to access non initialized content: {cType}!");
                return ContentState.Unavailable;
            }

            var cInfo = _ContentList[cType];

            cInfo.State = GetState(cInfo);

            if (cInfo.ContentBootType == ContentBootType.Downloadable && RemoteContentUpdated == false)
                return ContentState.Unavailable;
            else
                return cInfo.State;
        }

        /// <summary>
        /// Checks run in order: country availability, then boot type. BuiltIn is always Ready.
        /// Downloadable without remote data is Unavailable. Preloaded is compared against remote
        /// versions only. Any other boot type also needs its file on disk.
        /// </summary>
        private ContentState GetState(ContentInfo cInfo)
        {
            if (cInfo.AlwaysAvailable == false && cInfo.AvailableForActiveCountry == false)
            {
                return ContentState.Unavailable;
            }

            if (cInfo.ContentBootType == ContentBootType.BuiltIn)
            {
                return ContentState.Ready;
            }
            else if (cInfo.ContentBootType == ContentBootType.Downloadable && RemoteContentUpdated == false)
            {
                return ContentState.Unavailable;
            }

            if (cInfo.ContentBootType == ContentBootType.Preloaded)
            {
                if (_RemoteContentVersions != null)
                {

                    // Preloaded content that the server does not list is still Ready, since it
                    // ships with the app.
                    if (_RemoteContentVersions.RemoteContentList.ContainsKey(cInfo.ContentID))
                    {
                        var versionList = _RemoteContentVersions.RemoteContentList[cInfo.ContentID].VersionList;

                        if (versionList.ContainsKey(cInfo.CodeVersion))
                        {
                            // Example: remote asset version 3 for this code version against local
                            // version 2 gives OutdatedAssetVersion; equal or lower gives Ready.
                            if (versionList[cInfo.CodeVersion].Assetversion > cInfo.AssetVersion)
                            {
                                return ContentState.OutdatedAssetVersion;
                            }else
                            {
                                return ContentState.Ready;
                            }
                        }
                        else
                        {
                            return ContentState.Ready;
                        }
                    }
                    else
                    {
                        Debug.LogError("Content was deleted from server, but there is still something trying to access it. Clean up must have failed!");
                        return ContentState.Ready;
                    }
                }
            }
            else
            {
                // An empty FilePath counts as missing without touching the file system.
                bool hasFile = !string.IsNullOrEmpty(cInfo.FilePath) && File.Exists(cInfo.FilePath);
                Debug.LogError("Has content: " + hasFile + " " + cInfo.FilePath);

                if (_RemoteContentVersions != null)
                {
                    if (_RemoteContentVersions.RemoteContentList.ContainsKey(cInfo.ContentID))
                    {
                        // A listed but missing file is reported as LocalContentMissing before
                        // versions are compared, so UpdateContent will download it.
                        if (hasFile == false)
                        {
                            return ContentState.LocalContentMissing;
                        }

                        var versionList = _RemoteContentVersions.RemoteContentList[cInfo.ContentID].VersionList;

                        // When the server has no entry for this code version, there are no newer
                        // assets to fetch and the content counts as Ready.
                        if (versionList.ContainsKey(cInfo.CodeVersion))
                        {
                            if (versionList[cInfo.CodeVersion].Assetversion > cInfo.AssetVersion)
                            {
                                return ContentState.OutdatedAssetVersion;
                            }
                            else
                            {
                                return ContentState.Ready;
                            }
                        }
                        else
                        {
                            return ContentState.Ready;
                        }
                    }
                    else
                    {
                        Debug.LogError("Content was deleted from server, but there is still something trying to access it. Clean up must have failed!");
                        // Non-preloaded content that the server does not list is Unavailable,
                        // unlike the preloaded case above.
                        return ContentState.Unavailable;
                    }

                }
                else
                {
                    // Reached when no remote data is loaded; the Downloadable case already
                    // returned earlier, so only the local file decides here.
                    if (hasFile == false)
                    {
                        return ContentState.LocalContentMissing;
                    }
                    else
                    {
                        return ContentState.Ready;
                    }
                }
            }

            // Reached by Preloaded content when no remote version data is loaded.
            return ContentState.Ready;
        }

        /// <summary>
        /// Updates the content to the latest version for the specified content type
        /// </summary>
        public void UpdateContent(ContentType cType, UnityEngine.Events.UnityAction onComplete, UnityEngine.Events.UnityAction onFail, UnityEngine.Events.UnityAction onCancel = null, UnityEngine.Events.UnityAction<float> progress = null)
        {
            // Unknown types throw, as in OpenContent.
            if (!_ContentList.ContainsKey(cType))
            {
                throw new Exception("Tried to access non initialized content!");
            }

            // Stricter than OpenContent: on devices reported as having 512 MB or less, every
            // update is refused, regardless of the optimized flag.
            if(DeviceUtils.HasMoreThan512MB() == false)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_GENERIC"));
                CrashlyticsThreadSafe.LogError(string.Format("Device could not update {0} content because it has lass than 512m of system RAM.", cType));
                return;
            }

            _CancelDownload = _CancelDownload ?? new Dictionary<ContentType, bool>();

            var cInfo = _ContentList[cType];
            // Null when remote data is missing, the content ID is not listed, or there is no entry
            // for its code version; each of these fails the update.
            var vItem = GetRemoteVersionItem(cInfo);

            if (vItem == null)
            {
                CrashlyticsThreadSafe.LogError(string.Format("Tried to update {0} content, but remote version list is either null or does not contain an entry for this content!", cType));
                onFail?.Invoke();
                return;
            }

            if (string.IsNullOrEmpty(vItem.Url))
            {
                CrashlyticsThreadSafe.LogError(string.Format("Download url is empty for {0}", cType));
                onFail?.Invoke();
                return;
            }

            // Acts on the state cached by the last GetState call, so GetState must run first. In
            // any other state this returns without calling onComplete, onFail or onCancel.
            if (cInfo.State == ContentState.OutdatedAssetVersion || cInfo.State == ContentState.LocalContentMissing)
            {
                // The tick count is cast to int, which keeps only its low 32 bits and may be
                // negative. Example: url "…/b" becomes "…/b?t=-12345"; both requests share the
                // same value.
                int currTime = (int)DateTime.Now.Ticks;
                string url = vItem.Url + "?t=" + currTime;
                string resourcesURL = !string.IsNullOrEmpty(vItem.ResourceUrl) ? vItem.ResourceUrl + "?t=" + currTime : string.Empty;

                // Resets the flag to false so a cancel from an earlier download does not abort
                // this one.
                if (_CancelDownload.ContainsKey(cInfo.ContentType) == false)
                    _CancelDownload.Add(cInfo.ContentType, false);
                else
                    _CancelDownload[cInfo.ContentType] = false;

                // The main bundle downloads first and the resource bundle only after it succeeds.
                // ContentInfo is updated and saved only after every required file is written, so a
                // failure leaves the stored record unchanged.
                string assetFilePath = ContentSavePath + cInfo.BundleName;
                StartCoroutine(DownloadContent(cInfo.ContentType, url, assetFilePath, () =>
                {
                    if (!string.IsNullOrEmpty(resourcesURL))
                    {
                        string resourceFilePath = ContentSavePath + cInfo.BundleName + "_resources";
                        StartCoroutine(DownloadContent(cInfo.ContentType, resourcesURL, resourceFilePath, () =>
                        {
                            cInfo.State = ContentState.Ready;
                            cInfo.AssetVersion = vItem.Assetversion;
                            cInfo.InStreamingAssets = false;
                            cInfo.FilePath = assetFilePath;

                            _PersistedData.Save();

                            onComplete?.Invoke();
                        }, () =>
                        {
                            // A failed or cancelled resource download also removes the
                            // already-downloaded main bundle, so no half-installed pair remains on
                            // disk.
                            DeleteDownloadedContents(cInfo.BundleName);
                            onFail?.Invoke();
                        }, () =>
                        {
                            DeleteDownloadedContents(cInfo.BundleName);
                            onCancel?.Invoke();
                        }, progress));

                    }
                    else
                    {
                        // Without a resource URL the update completes right after the main bundle
                        // is saved.
                        cInfo.State = ContentState.Ready;
                        cInfo.AssetVersion = vItem.Assetversion;
                        cInfo.InStreamingAssets = false;
                        cInfo.FilePath = assetFilePath;

                        _PersistedData.Save();

                        onComplete?.Invoke();
                    }
                }, () =>
                {
                    DeleteDownloadedContents(cInfo.BundleName);
                    onFail?.Invoke();
                }, () =>
                {
                    DeleteDownloadedContents(cInfo.BundleName);
                    onCancel?.Invoke();
                }, progress));
            }
        }

        /// <summary>
        /// Cancels the update of content that is being downloaded at the moment.
        /// </summary>
        public void CancelUpdate(ContentType cType)
        {
            // Does nothing if no download was ever registered for the type. The flag stays true
            // until the next UpdateContent for that type resets it.
            if (_CancelDownload == null || _CancelDownload.ContainsKey(cType) == false)
                return;

            _CancelDownload[cType] = true;
        }

        /// <summary>
        /// Deletes the main bundle, the resource bundle and both manifests from the download
        /// folder; each file is skipped if absent.
        /// </summary>
        private void DeleteDownloadedContents(string bundleName)
        {
            var folderPath = ContentSavePath + bundleName + ".manifest";
            if (File.Exists(folderPath))
            {
                File.Delete(folderPath);
            }

            folderPath = ContentSavePath + bundleName;
            if (File.Exists(folderPath))
            {
                File.Delete(folderPath);
            }

            folderPath = ContentSavePath + bundleName + "_resources.manifest";
            if (File.Exists(folderPath))
            {
                File.Delete(folderPath);
            }

            folderPath = ContentSavePath + bundleName + "_resources";
            if (File.Exists(folderPath))
            {
                File.Delete(folderPath);
            }
        }

        /// <summary>
        /// Deletes the content for the specified type
        /// </summary>
        public void DeleteContent(ContentType cType)
        {
            // Throws for types that are not in the database.
            if (!_ContentList.ContainsKey(cType))
            {
                throw new Exception("Tried to access non initialized content!");
            }

            ContentInfo cInfo = _ContentList[cType];

            string check = ContentStaticPath + cInfo.BundleName;

            bool hasStaticBundle = File.Exists(check);
        }

        /// <summary>
        /// Two-level lookup, by content ID and then by code version, that returns null at the first
        /// missing level.
        /// </summary>
        RemoteContentVersionItem GetRemoteVersionItem(ContentInfo cInfo)
        {
            RemoteContentVersionItem rItem = null;

            if (_RemoteContentVersions != null && _RemoteContentVersions.RemoteContentList.ContainsKey(cInfo.ContentID))
            {
                var versionList = _RemoteContentVersions.RemoteContentList[cInfo.ContentID].VersionList;

                if (versionList.ContainsKey(cInfo.CodeVersion))
                {
                    rItem = versionList[cInfo.CodeVersion];
                }
            }

            return rItem;
        }

        /// <summary>
        /// The whole response is kept in memory and written at the end, replacing any existing
        /// file. A cancel calls only onCancel, while a network or HTTP error calls only onFail. The
        /// flag lookup assumes UpdateContent registered the type, otherwise it throws
        /// KeyNotFoundException.
        /// </summary>
        IEnumerator DownloadContent(ContentType cType, string url, string filePath, UnityEngine.Events.UnityAction onComplete, UnityEngine.Events.UnityAction onFail, UnityEngine.Events.UnityAction onCancel, UnityEngine.Events.UnityAction<float> onProgress)
        {
            Debug.LogError("Preparing do download from: " + url);
            UnityWebRequest request = UnityWebRequest.Get(url);

            request.SendWebRequest();
            // The progress loop below only starts once the server has answered with a status code
            // or the request has ended, so while the connection is still opening only cancel is
            // checked and no progress report happens.
            while (request.responseCode == 0 && !request.isDone)
            {
                if (_CancelDownload[cType])
                {
                    request.Abort();
                    onCancel?.Invoke();
                    yield break;
                }

                yield return null;
            }

            float progress = 0;
            // Exits on completion or on any error; progress is reported only when it rises above
            // the last reported value, so callbacks see a non-decreasing sequence.
            while (!request.isDone && !request.isNetworkError && !request.isHttpError)
            {
                if (_CancelDownload[cType])
                {
                    request.Abort();
                    onCancel?.Invoke();
                    yield break;
                }

                if (request.downloadProgress > progress)
                {
                    progress = request.downloadProgress;
                    onProgress?.Invoke(progress);
                }

                yield return null;
            }

            if (!request.isNetworkError && !request.isHttpError)
            {
                Debug.LogError("Saving to path: " + filePath);
                // Any existing file is removed before the downloaded bytes are written to the same
                // path.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                System.IO.File.WriteAllBytes(filePath, request.downloadHandler.data);

                onComplete?.Invoke();
            }
            else
            {
                Debug.LogError("Error: " + request.error);
                onFail?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Points AssetBundleManager at the shipped bundles; SetDynamicAssetPath below points it at
        /// the download folder. Callers switch between the two depending on where the content they
        /// are about to load lives.
        /// </summary>
        public void SetStaticAssetPath()
        {
            AssetBundleManager.SetSourceAssetBundleURL(ContentStaticPath);
        }

        public void SetDynamicAssetPath()
        {
            AssetBundleManager.SetSourceAssetBundleURL(ContentSavePath);
        }
    }
}
