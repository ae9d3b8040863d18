/*
 * Holds the app's catalog in a lazily created singleton Flux store. First access registers the
 * store with the dispatcher, loads the catalog cached in the local database, and asks the server
 * for a newer one. Every catalog, whether cached, fetched or empty, passes through SetCatalog and
 * ProcessCatalog, which add the fixed home sections, optional test zips and a per-device seeded
 * shuffle before observers are notified. Dispatched actions move between sections using a stack of
 * previous section ids, trigger server refreshes on login, logout, country or connectivity
 * changes, and forward UI events as store changes.
 */
using Flux;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Environment = Flux.Environment;
using Random = UnityEngine.Random;

namespace PeldaNor.Flux
{
	public class CatalogStore : FluxBaseStore
	{
		/// <summary>
		/// When true and a cached catalog exists, its JSON is parsed through
		/// CoroutineHelper.RunAsync and the catalog is set in the callback, instead of before the
		/// constructor returns.
		/// </summary>
		public static bool AsyncInitialize = false;
		
		private CatalogSection _currentSection;
		private static CatalogStore m_Instance;
		/// <summary>
		/// Ids of sections left by OPEN_CATALOG_SECTION, most recent on top;
		/// RETURN_TO_PREVIOUS_CATALOG_SECTION pops them back.
		/// </summary>
		private Stack<string> _previousSectionsIds = new Stack<string>();

		private CatalogStore()
		{
			FluxDispatcher.Instance.RegisterStore(this);
			GetCatalogData();
		}


		public override StoreType StoreType { get { return StoreType.CATALOG_STORE; } }
		public Catalog catalog { get; private set; }
		public bool Initialized { get; private set; }

		public CatalogSection previousSection
		{
			get
			{
				if (_previousSectionsIds.Count > 0)
				{
					string previousSectionId = _previousSectionsIds.Peek();
					// Ids are kept rather than section objects, so after a refresh the lookup
					// finds the section in the new catalog.
					return catalog.getSectionWithID(previousSectionId);
				}
				return null;
			}
		}

		public CatalogSection currentSection
		{
			get {
				// Falls back to the catalog's default section until one is opened, and caches it
				// in the field.
				if (_currentSection == null)
                {
					_currentSection = catalog.defaultSection;
			    }
				return _currentSection; 
			}
		}

		public bool CanReturnToPreviousSection
		{
			get { return _previousSectionsIds.Count > 0; }
		}

		private string getLocalImageFullURL(string imageName)
		{
			// For example, "games" becomes the bundled path "/Catalog/games.png", resolved by
			// AppConfig.
			return AppConfig.GetBundledImageFullURL("/Catalog/"+imageName+".png");
		}

		public string DrawingSectionImageURL { get { return getLocalImageFullURL("drawings"); } }
		public string GamesSectionImageURL { get { return getLocalImageFullURL("games"); } }
		public string VideoSectionImageURL { get { return getLocalImageFullURL("videos"); } }
		public string StoriesSectionImageURL { get { return getLocalImageFullURL("stories"); } }
		public string PlanetSectionImageURL { get { return getLocalImageFullURL("planet"); } }
		public string SurpriserySectionImageURL { get { return getLocalImageFullURL("surprisery"); } }
		public string LoadingItemImageURL { get { return getLocalImageFullURL("loading_item"); } }

		public static CatalogStore Instance
		{
			get
			{
				// Creating the store runs the constructor, which already registers with the
				// dispatcher and loads the catalog.
				if (m_Instance == null)
					m_Instance = new CatalogStore();

				return m_Instance;
			}
		}

		public void GetCatalogData()
		{
			User user = UserManagerStore.Instance.CurrentUser;
			DBManager.DBCatalog dbCatalog = Singleton<DBManager>.Instance.GetDBCatalog(user);
			// Without a cached catalog, the else branch sets a null catalog, which SetCatalog
			// turns into an empty one with the built-in sections.
			if (dbCatalog != null && AsyncInitialize)
			{
				CatalogJSONParser parser = new CatalogJSONParser(new Locale(dbCatalog.locale));
				CoroutineHelper.RunAsync(parser.Parse, dbCatalog.json, catalog =>
				{
					SetCatalog(catalog);
					// The server request uses the cached catalog's timestamp because
					// countryChanged is false.
					UpdateCatalogFromServer(false);
				});
			}
			else
			{
				Catalog catalog = null;
				if (dbCatalog != null)
				{
					CatalogJSONParser parser = new CatalogJSONParser(new Locale(dbCatalog.locale));
					catalog = parser.Parse(dbCatalog.json);
				}

				SetCatalog(catalog);
				UpdateCatalogFromServer(false);
			}
		}

		public override void OnDispatch(FluxAction action)
		{
			if (action.ActionType == FluxActionType.FAILED_FETCH_CATALOG_FROM_SERVER)
			{
				this.LogError("Failed to fetch remote catalog with error ");
			}
			else if (action.ActionType == FluxActionType.OPEN_CATALOG_SECTION)
			{
				CatalogSection previousSection = currentSection;
				// Read through currentSection so the default section is used when none was
				// opened yet.
				_previousSectionsIds.Push(previousSection.id);
				
				_currentSection = action.Payload as CatalogSection;
				EmitChanges(new CatalogSectionChanged()
				{
					CurrentSection = _currentSection,
					PreviousSection = previousSection
				});
			}
			else if (action.ActionType == FluxActionType.RETURN_TO_PREVIOUS_CATALOG_SECTION)
			{
				// The section being left becomes the event's PreviousSection, and the popped id is
				// looked up in the current catalog.
				CatalogSection previousSection = _currentSection;
				string previousSectionId = _previousSectionsIds.Pop();
				_currentSection = catalog.getSectionWithID(previousSectionId);
				EmitChanges(new CatalogSectionChanged()
				{
					CurrentSection = _currentSection,
					PreviousSection = previousSection
				});
			}
			else if (action.ActionType == FluxActionType.USR_COUNTRY_CHANGED ||
					 action.ActionType == FluxActionType.USR_DO_LOGIN ||
					 action.ActionType == FluxActionType.USR_DO_LOGOUT)
			{
				// Passing true sends timestamp 0 instead of the cached one, because the user or
				// country behind the catalog changed.
				UpdateCatalogFromServer(true);
			}
			else if (action.ActionType == FluxActionType.INTERNET_AVAILABILITY_CHANGED)
			{
                // Regaining internet asks the server using the cached timestamp; in both cases
                // observers get InternetAvailabilityChanged.
                if (Singleton<InternetChecker>.Instance.HasInternet)
                {
					UpdateCatalogFromServer(false);
                }
                else
                {
					Debug.LogError("No internet");
                }
				
				EmitChanges(new InternetAvailabilityChanged());
			}
			else if (action.ActionType == FluxActionType.ISLAND_FOCUS_CHANGE)
            {
				CatalogItem catalogItem = action.Payload as CatalogItem;
				// Payloads that are not a CatalogItem are ignored without emitting anything.
				if (catalogItem != null)
				{
					EmitChanges(new IslandChanged()
					{
						CatalogItem = catalogItem
					});
				}
			}
			else if (action.ActionType == FluxActionType.END_SECTION_DRAG)
            {
				EmitChanges(new SectionDragEnded());
            }
			else if (action.ActionType == FluxActionType.REFRESH_CATALOG_NONET)
            {
				EmitChanges(new CatalogAvailabilityChanged());
			}
		}

		private Catalog CreateEmptyCatalog()
		{
			User user = UserManagerStore.Instance.CurrentUser;
			// An empty catalog in the user's locale still goes through ProcessCatalog, so home
			// shows the built-in sections.
			Catalog catalog = new Catalog(user.Locale);

			this.ProcessCatalog(ref catalog);

			return catalog;
		}

		private void SetCatalog(Catalog catalog)
		{
			// Identify and save the Refresh Mode
			bool refreshMode = this.catalog != null;

			if (catalog == null)
				catalog = CreateEmptyCatalog();
			else
				this.ProcessCatalog(ref catalog);

			Initialized = true;

			this.catalog = catalog;

			// Normalize the internal structure
			if (refreshMode)
			{
				// On refresh, the current section is looked up by id in the new catalog so it
				// points at the new object; the first set emits a plain change instead.
				UpdateCurrentSection();
				EmitChanges(new CatalogRefreshed());
			}
			else
			{
				EmitChanges();
			}
		}

		private void ProcessCatalog(ref Catalog catalog)
		{
			// Seeding from the device id and catalog timestamp makes the shuffles below repeat the
			// same order each time the same catalog is processed on one device, while differing
			// between devices.
			Random.seed = GetRandomSeedForCatalog(catalog);

			if (AppConfig.ShouldUseNewHome)
			{
				// Add Surprisery to top
				CatalogItem spSection = new CatalogItem();
				spSection.id = "surprisery";
				spSection.imageURL = SurpriserySectionImageURL;
				spSection.itemType = CatalogItem.ItemType.Section;
				spSection.originCatalog = catalog;
				spSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("home_section_daily_surprise");
				// Surprisery goes to the front and the sections below are appended after the
				// catalog's own items, so home ends with drawings, video, games, bedTimeStories
				// and planet.
				catalog.homeSection.itemIds.Insert(0, spSection.id);
				catalog.userItems.Add(spSection.id, spSection);
			}

			// Add creator section
			CatalogItem creatorSection = new CatalogItem();
			creatorSection.id = "drawings";
			creatorSection.imageURL = DrawingSectionImageURL;
			creatorSection.itemType = CatalogItem.ItemType.Section;
			creatorSection.originCatalog = catalog;
			creatorSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("HOME_BUTTON_SECTION_CREATOR");
			catalog.homeSection.itemIds.Add(creatorSection.id);
			catalog.userItems.Add(creatorSection.id, creatorSection);

			// Add video section
			CatalogItem videoSection = new CatalogItem();
			videoSection.id = "video";
			videoSection.imageURL = VideoSectionImageURL;
			videoSection.itemType = CatalogItem.ItemType.Section;
			videoSection.originCatalog = catalog;
			videoSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("HOME_BUTTON_SECTION_VIDEOS");
			catalog.homeSection.itemIds.Add(videoSection.id);
			catalog.userItems.Add(videoSection.id, videoSection);

			// Add game section
			CatalogItem gameSection = new CatalogItem();
			gameSection.id = "games";
			gameSection.imageURL = GamesSectionImageURL;
			gameSection.itemType = CatalogItem.ItemType.Section;
			gameSection.originCatalog = catalog;
			gameSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("HOME_BUTTON_SECTION_PLAY_AND_LEARN");
			catalog.homeSection.itemIds.Add(gameSection.id);
			catalog.userItems.Add(gameSection.id, gameSection);

			// Add stories section
			CatalogItem storiesSection = new CatalogItem();
			storiesSection.id = "bedTimeStories";
			storiesSection.imageURL = StoriesSectionImageURL;
			storiesSection.itemType = CatalogItem.ItemType.Section;
			storiesSection.originCatalog = catalog;
			storiesSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("HOME_BUTTON_SECTION_STORIES");
			catalog.homeSection.itemIds.Add(storiesSection.id);
			catalog.userItems.Add(storiesSection.id, storiesSection);

			// Add planet section
			CatalogItem planetSection = new CatalogItem();
			planetSection.id = "planet";
			planetSection.imageURL = PlanetSectionImageURL;
			planetSection.itemType = CatalogItem.ItemType.Section;
			planetSection.originCatalog = catalog;
			planetSection.title = Singleton<MKLanguageManager>.Instance.GetTextValue("HOME_BUTTON_SECTION_PLANET");
			catalog.homeSection.itemIds.Add(planetSection.id);
			catalog.userItems.Add(planetSection.id, planetSection);

			// Runs only when the current environment is Quality.
			if (Environment.Quality == EnvironmentStore.Instance.environment)
			{
				// Code to easily add a local build zip file to the catalog for testing.
				AddLocalTestFilesToCatalog(ref catalog);
			}

			RandomShuffleSectionItems(ref catalog.bedTimeStoriesSection);
			RandomShuffleSectionItems(ref catalog.gamesSection);
			RandomShuffleSectionItems(ref catalog.videoSection);

			// The shuffles run after the catalog seed is set and before RandomHelper.SetRandomSeed
			// is called.
			RandomHelper.SetRandomSeed();
		}

		private int GetRandomSeedForCatalog(Catalog catalog)
		{
			string deviceGuid = null;
			if (PlayerPrefs.HasKey("catalog_store_device_guid"))
			{
				deviceGuid = PlayerPrefs.GetString("catalog_store_device_guid");
			}
			else
			{
				// The guid is created once, without dashes, and kept in PlayerPrefs, so the seed
				// stays stable across launches.
				deviceGuid = Guid.NewGuid().ToString().Replace("-",string.Empty);
				PlayerPrefs.SetString("catalog_store_device_guid", deviceGuid);
			}

			// The fifth character adds its char code to the timestamp; for example, 'a' (97) with
			// timestamp 1000 gives seed 1097.
			int randomSeed = deviceGuid[4] + catalog.timestamp;

			return randomSeed;
		}

		private void RandomShuffleSectionItems(ref CatalogSection section)
		{
			section.itemIds.Shuffle<string>();
		}

		private void AddLocalTestFilesToCatalog(ref Catalog catalog)
		{
			// Test zips are read from the external storage root on Android and from
			// persistentDataPath elsewhere.
			var path = Application.persistentDataPath;
			// Only on Android; other platforms have no android.os.Environment class.
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment"))
				{
					path = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getAbsolutePath");
				}
			}

			Debug.Log("Checking local test files in path " + path);

			DirectoryInfo dir = new DirectoryInfo(path);
			FileInfo[] info = dir.GetFiles();
			foreach (FileInfo file in info)
			{
				Debug.Log("file.Extension " + file.Extension);
				// The extension match is exact, so ".ZIP" is skipped.
				if (file.Extension == ".zip")
				{
					Debug.Log("Found local test file in path " + file.FullName);
					CatalogItem testSection = new CatalogItem();
					testSection.id = file.Name;
					testSection.imageURL = null;
					testSection.itemType = CatalogItem.ItemType.Content;
					testSection.itemSubType = CatalogItem.ItemSubType.Game;

                    if (file.Name.StartsWith("kam_"))
                    {
						testSection.linkKBMURL = "file://" + file.FullName;
					} else
                    {
						testSection.linkURL = "file://" + file.FullName;
					}

					testSection.originCatalog = catalog;
					testSection.title = file.Name;
					// Each zip is inserted at the front of home, so test items come before
					// surprisery and the last file listed ends up first.
					catalog.homeSection.itemIds.Insert(0, testSection.id);
					catalog.userItems.Add(testSection.id, testSection);
				}
			}
		}

		private void UpdateCurrentSection()
		{
			// Reads the old section's id through currentSection, so the default section is used if
			// none was opened.
			_currentSection = catalog.getSectionWithID(currentSection.id);
		}

		public void UpdateCatalogFromServer(bool countryChanged)
		{
			int remoteTimestamp = 0;
			CatalogJSONParser catalogParser = new CatalogJSONParser(UserManagerStore.Instance.CurrentUser.Locale);

			// Timestamp 0 is sent when there is no catalog yet or countryChanged is true;
			// otherwise the current catalog's timestamp is sent.
			if (catalog != null && !countryChanged)
            {
				remoteTimestamp = catalog.timestamp;
			}

			SvGetCatalog getCatalog = new SvGetCatalog(AppConfigStore.Instance.Config, UserManagerStore.Instance.CurrentUser, remoteTimestamp);
			new DataFetcher<Catalog>().Fetch(getCatalog, catalogParser, fetchedParser =>
			{
				var serverCatalog = fetchedParser.Result;
				// A null fetch result leaves the catalog as it is; a fetched one is set and its
				// JSON is stored as the local catalog that GetCatalogData reads.
				if (serverCatalog != null)
				{
					SetCatalog(serverCatalog);
					Singleton<DBManager>.Instance.UpdateLocalCatalog(serverCatalog, catalogParser.Json);
				}
			});
		}
	}

}
