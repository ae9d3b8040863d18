using System;
using System.IO;
using MKExternal;
using UnityEngine;
using UnityEngine.Assertions;
using Vuforia;

namespace Forge.Unity.IxraDor
{
    public class ApplicationController : MonoBehaviour, ISaveLoadRoot
    {
        public enum AssetsType
        {
            Local,
            AssetsBundle
        }

        public enum GameVersionType
        {
            Easy,
            Normal
        }
        
        private const string VideoUrl = "https://media.example/videos/final/index.m3u8";

        
        [Header("Loading Screen")]
        [SerializeField]
        private LoadingScreenUI loadingScreen;
        
        [Header("Data")]
        [SerializeField]
        private GeneralSettings generalSettings;
        [SerializeField] private LevelsTable levelsTable;
        [SerializeField] private FishesTable fishesTable;
        
        [Header("PersistentData")]
        [SerializeField]
        private PersistentData persistentFlowData;

        [SerializeField]
        private bool debugEnableSaveGame = true;
        [SerializeField]
        private MoveCamera.MovementType debugCameraMovement = MoveCamera.MovementType.RotationByDistance;
        [Header("DebugSettings")]
        [Tooltip("Debug parameters working only in debug or development build")] 
        [SerializeField]
        private SaveDataManager.SaveGameType debugSaveGameType = default;
        [SerializeField]
        private bool overrideCameraSettings = false;

        [SerializeField]
        private GameVersionType gameVersionType = GameVersionType.Easy;

        private GenericUI rootUI;
        private FishesTable fishesTableInstance;
        private LevelsTable levelsTableInstance;
        private PersistentData  persistentDataInstance;
        private int endlessDifficultyLevel = 0;
        private LevelsTable.Level currentStoryLevel;
        private FishesTable.FishType currentEndlessFishTarget;
        private GameManager.GameRenderingMode currentGameRenderingMode = GameManager.GameRenderingMode.Normal;

        private AssetsType assetsType = AssetsType.AssetsBundle;
        private MoveCamera.MovementType cameraMovement = MoveCamera.MovementType.RotationByDistance;
        private bool enableSaveGame = true;
        private SaveDataManager.SaveGameType saveGameType  = SaveDataManager.SaveGameType.Binary;
        private SaveDataManager saveDataManager;
        private string saveGameName;

        public bool IsComingFromGameResult { get; set; }
        
        [System.Serializable]
        private class PersistentData : SaveLoadData
        {
            public bool isfirstIntroSeen;
            public bool arTutorialSeen;
            public bool gameTutorialSeen;
            public bool finalVideoSeen;

            public PersistentData(string id) : base(id)
            {
            }
            
            public void Reset()
            {
                isfirstIntroSeen = false;
                arTutorialSeen = false;
                gameTutorialSeen = false;
                finalVideoSeen = false;
            }

            public void Assign(PersistentData src)
            {
                isfirstIntroSeen = src.isfirstIntroSeen;
                arTutorialSeen = src.arTutorialSeen;
                gameTutorialSeen = src.gameTutorialSeen;
                finalVideoSeen = src.finalVideoSeen;
            }
        }

        private Animator _animator;
        
        private Animator Animator
        {
            get
            {
                if (_animator == null)
                {
                    _animator = GetComponent<Animator>();
                }

                return _animator;
            }
        }
        
        private static ApplicationController instance;

        private void Awake()
        {
            
            #if UNITY_EDITOR || DEVELOPMENT_BUILD
            saveGameType = debugSaveGameType;
            enableSaveGame = debugEnableSaveGame;
            cameraMovement = overrideCameraSettings ? debugCameraMovement : generalSettings.GetCameraMovementType();
            #else
            saveGameType = SaveDataManager.SaveGameType.Binary;
            enableSaveGame = true;
            cameraMovement = generalSettings.GetCameraMovementType();
            #endif
            
            InitLog();
            
            levelsTableInstance = Instantiate(levelsTable);
            fishesTableInstance = Instantiate(fishesTable);

            persistentDataInstance = new PersistentData(persistentFlowData.GetId());

            InitSaveSettings();
            
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(loadingScreen.transform.parent);
            
            GenericUI.RegisterListener(OnGenericUIEnter, OnGenericUIExit);

            InitApplicationSettings();
            
            Service.CreateInstance(LocalizationUtils.FromIso639_1ToSystemLanguage(MKExternalInterface.Instance.GetAppContext().LanguageCode));
            AnalyticsWrapper.TrackAppStart();

        }

        void Start()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            instance = null;
        }

        private void InitLog()
        {
            Debug.unityLogger.logEnabled = false;
            Assert.raiseExceptions = false;
        }

        
        public static ApplicationController GetInstance()
        {
            return instance;
        }

        public LoadingScreenUI GetLoadingScreen() => loadingScreen;
        
        public GenericUI GetRootUI()
        {
            return rootUI;
        }
        
        public void Load()
        {
            if (enableSaveGame)
            {
                saveDataManager.Load(saveGameName);   
            }
        }

        public void Save()
        {
            if (enableSaveGame)
            {
                saveDataManager.Save(saveGameName);
            }
        }
        
        private void OnGenericUIEnter(GenericUI genericUI)
        {
            CustomLog.Log($"Registering UI {genericUI.gameObject.name}");
            rootUI = genericUI;
        }

        private void OnGenericUIExit(GenericUI genericUI)
        {
            CustomLog.Log($"Unegistering UI {genericUI.gameObject.name}");
            rootUI = null;
        }

        private void InitSaveSettings()
        {
            saveDataManager = new SaveDataManager(saveGameType);
            saveDataManager.Register(fishesTableInstance);
            saveDataManager.Register(levelsTableInstance);
            saveDataManager.Register(this);
            saveDataManager.CheckForUniqueId();

            saveGameName = $"IxraDor{Path.AltDirectorySeparatorChar}{MKExternalInterface.Instance.GetAppContext().ChildID}{Path.AltDirectorySeparatorChar}{generalSettings.GetSaveGameName()}";
            Load();
        }

        public LevelsTable GetLevelsTable() => levelsTableInstance;

        public FishesTable GetFishesTable() => fishesTableInstance;

        public int GetEndlessDifficultyLevel()
        {
            return Mathf.Min(endlessDifficultyLevel + 1, levelsTable.maxLevel);
        }

        public GeneralSettings GetGeneralSettings()
        {
            return generalSettings;
        }

        public void SetCurrentStoryLevel(LevelsTable.Level storyLevel)
        {
            currentStoryLevel = storyLevel;
        }

        public void SetCurrentEndlessFishTarget(FishesTable.FishType type)
        {
            currentEndlessFishTarget = type;
        }

        public FishesTable.FishType GetCurrentEndlessFishTarget()
        {
            return currentEndlessFishTarget;
        }

        public void SetGameRenderingMode(GameManager.GameRenderingMode gameRenderingMode)
        {
            currentGameRenderingMode = gameRenderingMode;
            if(currentGameRenderingMode == GameManager.GameRenderingMode.AR)
                AnalyticsWrapper.TrackModeStart("AR");
            else
                AnalyticsWrapper.TrackModeStart("3D");
        }

        public GameManager.GameMode GetGameMode()
        {
            return currentStoryLevel != null ? GameManager.GameMode.Story : GameManager.GameMode.Endless;
        }

        public void CommitResult(int levelStars)
        {
            IsComingFromGameResult = true;
            if(currentStoryLevel != null)
            { 
                currentStoryLevel.lockableObject.unlocked = true;
                fishesTableInstance.GetFishData(currentStoryLevel.targetType).lockableObject.unlocked = true;
            }
            else
                endlessDifficultyLevel = Mathf.Min(endlessDifficultyLevel += 1, levelsTable.maxLevel);

            MKExternalInterface.Instance.AddStars(levelStars, "Endless mode stars");
        }

        public GameManager.GameRenderingMode GetGameRenderingMode()
        {
            return currentGameRenderingMode;
        }

        public bool IsFirstTime()
        {
            return !persistentDataInstance.isfirstIntroSeen;
        }

        public void ClearRootUI()
        {
            rootUI = null;
        }

        public bool IsAnyNewUnlockedEntry()
        {
            foreach (var fishData in fishesTableInstance.fishesList)
            {
                if (fishData.lockableObject.unlocked && !fishData.lockableObject.alreadySeen)
                    return true;
            }

            return false;
        }

        public bool AreAllCreaturesUnlocked()
        {
            int creaturesUnlocked = 0;
            foreach (var fishData in fishesTableInstance.fishesList)
            {
                if (fishData.lockableObject.unlocked)
                    creaturesUnlocked++;
            }

            return creaturesUnlocked == fishesTableInstance.fishesList.Length;
        }

        public bool ShallJumpToGame()
        {
            return endlessDifficultyLevel > 0 && IsComingFromGameResult;
        }
        
        public bool GetFirstIntroSeen()
        {
            return persistentDataInstance.isfirstIntroSeen;
        }

        public void SetFirstIntroSeen(bool value)
        {
            persistentDataInstance.isfirstIntroSeen = value;
        }

        public bool GetARTutorialSeen()
        {
            return persistentDataInstance.arTutorialSeen;
        }

        public void SetARTutorialSeen(bool value)
        {
            persistentDataInstance.arTutorialSeen = value;
        }

        public bool GetGameTutorialSeen()
        {
            return persistentDataInstance.gameTutorialSeen;
        }

        public void SetGameTutorialSeen(bool value)
        {
            persistentDataInstance.gameTutorialSeen = value;
        }

        public void SetUnlockAlreadySeen(bool value)
        {
            foreach (var fishData in fishesTableInstance.fishesList)
            {
                if (fishData.lockableObject.unlocked && !fishData.lockableObject.alreadySeen)
                {
                    fishData.lockableObject.alreadySeen = value;
                }
            }
        }

        public bool GetFinalVideoSeen()
        {
            return persistentDataInstance.finalVideoSeen;
        }

        public void SetVideoSeen(bool value)
        {
            persistentDataInstance.finalVideoSeen = value;
        }
        
        public void RegisterToManager(Action<SaveLoadData> onSaveLoadDataRegistered)
        {
            onSaveLoadDataRegistered?.Invoke(persistentDataInstance);
        }

        public MoveCamera.MovementType GetCameraMovementType()
        {
            return cameraMovement;
        }

        #region MiniLanrezoLauncher 

        public void Quit()
        {
            if (assetsType == AssetsType.AssetsBundle)
            {
                if (VuforiaRuntime.Instance.InitializationState == VuforiaRuntime.InitState.INITIALIZED)
                {
                    VuforiaRuntime.Instance.Deinit();    
                }
                
                RestoreOriginalApplicationSettings();

                var temporaryContainer = new GameObject();
                AudioManager.Instance.transform.SetParent(temporaryContainer.transform);
                loadingScreen.transform.parent.SetParent(temporaryContainer.transform);
                transform.SetParent(temporaryContainer.transform);
                
                Service.DestroyInstance();

                var mkExternalInterface = MKExternalInterface.Instance;
                mkExternalInterface.ClearMemory();
                mkExternalInterface.CloseExternalApp();
            }
            else
            {
                Application.Quit();
            }
        }

        public string GetVideoUrl()
        {
            return VideoUrl;
        }


        public AssetsType GetAssetsType()
        {
            return assetsType;
        }

        public GameVersionType GetGameVersionType()
        {
            return gameVersionType;
        }

        #endregion

        #region Application Settings

        private struct QualitySettingsCache
        {
            public int pixelLightCount;
            public int targetFrameRate;
            public int vSyncCount;
            public BlendWeights blendWeights;
        }

        private QualitySettingsCache settingsCache;

        private void InitApplicationSettings()
        {
            settingsCache.targetFrameRate = Application.targetFrameRate;
            settingsCache.vSyncCount = QualitySettings.vSyncCount;
            settingsCache.pixelLightCount = QualitySettings.pixelLightCount;
            settingsCache.blendWeights = QualitySettings.blendWeights;   
            
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 2;
            QualitySettings.pixelLightCount = 1;
            QualitySettings.blendWeights = BlendWeights.TwoBones;
        }

        private void RestoreOriginalApplicationSettings()
        {
            Application.targetFrameRate = settingsCache.targetFrameRate;
            QualitySettings.vSyncCount = settingsCache.vSyncCount;
            QualitySettings.pixelLightCount = settingsCache.pixelLightCount;
            QualitySettings.blendWeights = settingsCache.blendWeights;   
        }

        #endregion
    }
}
