/*
 * Builds the GarneLia scenes in code and registers one builder per scene name with EngineHost, so
 * that loading a scene runs the matching method. Each builder creates its root GameObject
 * inactive, adds components and assigns their references, then activates it, so the components'
 * Awake and OnEnable run only once their fields are set. The start menu creates the configuration
 * and navigation stores only when none exists yet. The game scene later reads the selected level
 * from that configuration store. Levels, VehicleData and Prefabs build fresh assets and objects on
 * every call, while Child and Button are the shared helpers for building the hierarchy and wiring
 * clicks.
 */
using System.Collections.Generic;
using GarneLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the GarneLia content's scenes hold, built as Unity would load them. The start menu: the
    /// configuration store with the QR list of the vehicle cards and the navigation store (both
    /// live across scene loads), the menu renderer with the vehicle tiles, the vehicle panel and the
    /// campaign map's pins. The game scene: the race store with its vehicle and prefab databases,
    /// the camera, the path manager, the HUD, the result screen and the road of the started level.
    /// The unlock scene: the vehicle in the navigation store's payload on its turntable.
    /// </summary>
    public static class GarneLiaScenes
    {
        /// <summary>
        /// Register must run before any of these four scene names is loaded. Each lambda builds a
        /// fresh scene every time its name is loaded.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene(GameScene.MainMenuSceneName, () => StartMenu());
            EngineHost.RegisterScene(GameScene.GameSceneName, () => Game());
            EngineHost.RegisterScene(GameScene.FlierUnlockSceneName, () => VehicleUnlock());
            EngineHost.RegisterScene(GameScene.EndGameSceneName, () => EndGame());
        }

        /// <summary>The QR codes printed on the vehicle cards (ContentDatabase.json lists the same).</summary>
        public static VehicleQRCodeDictionary QRCodes()
        {
            // Maps each printed code to the vehicle it unlocks. Muscle has no entry, so only the
            // other two vehicles can be reached by scanning.
            return new VehicleQRCodeDictionary { { "GL-BLITZ", VehicleType.BlitzSpeeder }, { "GL-GT", VehicleType.GTHunter } };
        }

        /// <summary>
        /// The order of this array sets the order of the garage tiles in StartMenu and of the
        /// cheering models in EndGame.
        /// </summary>
        static readonly VehicleType[] Vehicles = { VehicleType.Muscle, VehicleType.BlitzSpeeder, VehicleType.GTHunter };

        public static CRStartMenuRenderer StartMenu()
        {
            // Every scene builder starts with its own camera carrying the MainCamera tag.
            Camera();
            // The store persists across loads, so reopening the menu reuses the existing store
            // instead of creating a second one.
            if (!CRConfigurationStore.InstanceExists)
            {
                var storeGo = new GameObject("CRConfigurationStore");
                // The object is kept inactive until QRList is assigned, so the store's Awake and
                // OnEnable already see the QR list.
                storeGo.SetActive(false);
                storeGo.AddComponent<CRConfigurationStore>().QRList = QRCodes();
                storeGo.SetActive(true);
            }
            if (!CRNavigationStore.InstanceExists)
                new GameObject("CRNavigationStore").AddComponent<CRNavigationStore>();

            // The menu root stays inactive until its tiles, pins and panel are all in place, and
            // is activated just before it is returned.
            var go = new GameObject("Menu");
            go.SetActive(false);
            var menu = go.AddComponent<CRStartMenuRenderer>();
            menu.VehicleDB = VehicleData();
            menu.LevelList = Levels();
            menu.CollectionRoot = Child(go, "Collection");
            menu.VehicleList = new List<VehicleCollectionControl>();
            // Creates one tile per entry of Vehicles under the Collection root, each with its own
            // Image and Button. The tiles' clicks are not wired here.
            foreach (var type in Vehicles)
            {
                var tile = Child(menu.CollectionRoot, type.ToString()).AddComponent<VehicleCollectionControl>();
                tile.VehicleType = type;
                tile.VehicleImage = tile.gameObject.AddComponent<Image>();
                tile.Button = tile.gameObject.AddComponent<Button>();
                menu.VehicleList.Add(tile);
            }
            menu.CampaignRoot = Child(go, "Campaign");
            Button(Child(menu.CampaignRoot, "Garage"), menu.OpenCollection);
            menu.PinList = new List<CampaignMapLevelPin>();
            // Creates one pin per level in the list, named from Level1 upward. With the six levels
            // from Levels, this gives Level1 to Level6.
            for (int i = 0; i < menu.LevelList.LevelDictionary.Count; i++)
            {
                var pin = Child(menu.CampaignRoot, "Level" + (i + 1)).AddComponent<CampaignMapLevelPin>();
                pin.UnlockedPin = Child(pin.gameObject, "Unlocked");
                pin.LockedPin = Child(pin.gameObject, "Locked");
                pin.LevelText = Child(pin.gameObject, "Level").AddComponent<TMPro.TextMeshPro>();
                pin.StarList = new List<GameObject>();
                // Each pin gets three stars, Star0 to Star2, and each star has a Full child.
                for (int s = 0; s < 3; s++)
                {
                    pin.StarList.Add(Child(pin.gameObject, "Star" + s));
                    Child(pin.StarList[s], "Full");
                }
                menu.PinList.Add(pin);
            }
            menu.VehiclePannel = Pannel(go);
            go.SetActive(true);
            return menu;
        }

        /// <summary>The vehicle panel: portrait, name, stats bars, the unlock part and its buttons.</summary>
        static CRVehiclePannel Pannel(GameObject parent)
        {
            // The panel starts inactive, so it stays hidden when the menu root is activated.
            var go = Child(parent, "VehiclePannel");
            go.SetActive(false);
            var pannel = go.AddComponent<CRVehiclePannel>();
            pannel.CarImage = Child(go, "Car").AddComponent<Image>();
            pannel.CarName = Child(go, "Name").AddComponent<TMPro.TextMeshProUGUI>();
            pannel.StatsPannel = Child(go, "Stats");
            pannel.SpeedImage = Child(pannel.StatsPannel, "Speed").AddComponent<Image>();
            pannel.AccelerationImage = Child(pannel.StatsPannel, "Acceleration").AddComponent<Image>();
            pannel.FuelImage = Child(pannel.StatsPannel, "Fuel").AddComponent<Image>();
            pannel.StrengthImage = Child(pannel.StatsPannel, "Strength").AddComponent<Image>();
            pannel.UnlockPannel = Child(go, "UnlockPannel");
            pannel.UnlockTip = Child(pannel.UnlockPannel, "Tip").AddComponent<Text>();
            pannel.VehicleCostText = Child(pannel.UnlockPannel, "Cost").AddComponent<Text>();
            var unlock = Child(pannel.UnlockPannel, "Unlock");
            // Adding a RectTransform replaces the Unlock object's Transform, and the panel keeps
            // that RectTransform as UnlockButtonRT.
            pannel.UnlockButtonRT = unlock.AddComponent<RectTransform>();
            Button(unlock, pannel.UnlockVehicle);
            Button(Child(pannel.UnlockPannel, "QR"), pannel.OpenQRService);
            pannel.PlayButton = Child(go, "Play");
            Button(pannel.PlayButton, pannel.OpenCampaign);
            Button(Child(go, "Close"), pannel.Close);
            pannel.LockScreen = Child(go, "LockScreen");
            pannel.LockScreen.SetActive(false);
            return pannel;
        }

        static void Camera()
        {
            var cam = new GameObject("Main Camera");
            // The MainCamera tag is what Camera.main looks up.
            cam.tag = "MainCamera";
            cam.AddComponent<UnityEngine.Camera>();
        }

        /// <summary>The vehicle database asset: name and stats of each vehicle (the Blitz Speeder's tank is small).</summary>
        static VehicleDB VehicleData()
        {
            // Muscle and GT Hunter carry 100 fuel while the Blitz Speeder carries 3. GT Hunter's
            // base speed is 160, against 150 for the other two.
            var db = ScriptableObject.CreateInstance<VehicleDB>();
            db.VehicleList.Add(VehicleType.Muscle, new GarneLia.VehicleData { VehicleType = VehicleType.Muscle, VehicleName = "Muscle", Stats = new VehicleStats { BaseSpeed = 150, Acceleration = 300, MaxFuel = 100, Strength = 1 } });
            db.VehicleList.Add(VehicleType.BlitzSpeeder, new GarneLia.VehicleData { VehicleType = VehicleType.BlitzSpeeder, VehicleName = "Blitz Speeder", Stats = new VehicleStats { BaseSpeed = 150, Acceleration = 300, MaxFuel = 3, Strength = 1 } });
            db.VehicleList.Add(VehicleType.GTHunter, new GarneLia.VehicleData { VehicleType = VehicleType.GTHunter, VehicleName = "GT Hunter", Stats = new VehicleStats { BaseSpeed = 160, Acceleration = 300, MaxFuel = 100, Strength = 1 } });
            return db;
        }

        /// <summary>The prefab database asset: a car of each vehicle's class, with its driver and explosion.</summary>
        static PrefabDatabase Prefabs()
        {
            // The holder stays inactive, so the cars, wreck and can under it never run or collide.
            // They serve only as templates in the database.
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            var db = ScriptableObject.CreateInstance<PrefabDatabase>();
            // This local helper adds one car template of vehicle class T under the holder and
            // registers it under type. Adding the same type twice would throw, so each VehicleType
            // maps to one car.
            void Car<T>(VehicleType type) where T : BaseVehicle
            {
                var car = Child(holder, type.ToString());
                // Templates sit 500 units behind the origin.
                car.transform.position = new Vector3(0, 0, -500);
                car.AddComponent<Rigidbody>();
                // The car's collider is 4 wide, 2 high and 6 long. The wreck's collider below is 6
                // by 4 by 8.
                car.AddComponent<BoxCollider>().size = new Vector3(4, 2, 6);
                var vehicle = car.AddComponent<T>();
                vehicle.Driver = car.AddComponent<VehicleDriver>();
                vehicle.ExplosionFX = Child(car, "Explosion").AddComponent<ParticleSystem>();
                db.VehicleList.Add(type, car);
            }
            Car<MuscleCar>(VehicleType.Muscle);
            Car<BlitzSpeeder>(VehicleType.BlitzSpeeder);
            Car<GTHunter>(VehicleType.GTHunter);
            // A wrecked car blocking its lane: a road block, so a car driving into it crashes.
            var wreck = Child(holder, "CarWreck");
            wreck.AddComponent<RoadBlock>();
            wreck.AddComponent<BoxCollider>().size = new Vector3(6, 4, 8);
            db.ActorList.Add(ActorType.CarWreck, wreck);
            // A jerrycan of petrol, picked up by the car that drives through it.
            var can = Child(holder, "PetrolCan");
            // The can's own AudioSource becomes the Jerrycan's SoundSource.
            can.AddComponent<Jerrycan>().SoundSource = can.AddComponent<AudioSource>();
            var pickup = can.AddComponent<BoxCollider>();
            // A trigger lets a car pass through the 2-unit cube and register the pickup instead of
            // colliding with it.
            pickup.isTrigger = true;
            pickup.size = new Vector3(2, 2, 2);
            db.ActorList.Add(ActorType.PetrolCan, can);
            return db;
        }

        /// <summary>
        /// Gives a chunk four waypoint lanes, from left to right. The formula x = (i - 1.5) * 10
        /// places them at -15, -5, 5 and 15.
        /// </summary>
        static WaypointPath[] Lanes(BaseChunk chunk)
        {
            var lanes = new WaypointPath[4];
            for (int i = 0; i < 4; i++)
            {
                lanes[i] = Child(chunk.gameObject, "Lane" + i).AddComponent<WaypointPath>();
                // Places a node every 125 units from 0 up to the chunk's length, inclusive. A
                // length of 250 gives nodes at 0, 125 and 250, but a length that 125 does not
                // divide gets no node at its very end.
                for (int z = 0; z <= chunk.Length; z += 125)
                {
                    var node = Child(lanes[i].gameObject, "Node" + z);
                    node.transform.localPosition = new Vector3((i - 1.5f) * 10, 0, z);
                    lanes[i].WPNodeList.Add(node.AddComponent<WaypointNode>());
                }
            }
            return lanes;
        }

        /// <summary>
        /// The campaign: six levels of 1000 units, each a start chunk, 250-unit pathways (a car wreck
        /// may stand in the inner right lane) and the end chunk, a jerrycan in the start's and pathways' inner left lane, every chunk with four lanes of waypoints over
        /// its road (a collider just below the cars' wheels).
        /// </summary>
        static CampaignLevelList Levels()
        {
            // Creates one hidden holder for the chunk templates and keeps it across loads. Each
            // call of Levels makes another such holder.
            var holder = new GameObject("Chunks");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var chunks = ScriptableObject.CreateInstance<ChunkList>();
            // This local helper builds one template chunk of class T with its lanes, a road
            // collider and its spawn points. It registers the chunk as the only Single-length
            // prefab of that chunk type.
            void Add<T>(ChunkType type) where T : BaseChunk
            {
                var chunk = Child(holder, typeof(T).Name).AddComponent<T>();
                chunk.LengthType = LengthType.Single;
                var lanes = Lanes(chunk);
                var road = Child(chunk.gameObject, "Road").AddComponent<BoxCollider>();
                // The road box is 1 unit high and centred at -1.55, so its top sits at -1.05, just
                // below the lanes at height 0. It is 40 wide, covering the lanes from -15 to 15,
                // and runs the chunk's full length from z = 0.
                road.center = new Vector3(0, -1.55f, chunk.Length / 2f);
                road.size = new Vector3(40, 1, chunk.Length);
                chunk.Paths = new ChunkPaths { OuterLeftPath = lanes[0], InnerLeftPath = lanes[1], InnerRightPath = lanes[2], OuterRightPath = lanes[3] };
                // Only pathway chunks get a wreck spawn point, at x = 5 (the inner right lane),
                // 125 units in.
                if (type == ChunkType.Pathway)
                {
                    chunk.SpawnRoot = Child(chunk.gameObject, "Spawns").transform;
                    var wreck = Child(chunk.SpawnRoot.gameObject, "Wreck").AddComponent<CarWreckSpawnPoint>();
                    wreck.Weight = 1;
                    wreck.transform.localPosition = new Vector3(5, 0, 125);
                }
                if (type == ChunkType.Pathway || type == ChunkType.Start)
                {
                    // A pathway already has a Spawns root from its wreck point, so only the start
                    // chunk creates one here.
                    if (chunk.SpawnRoot == null) chunk.SpawnRoot = Child(chunk.gameObject, "Spawns").transform;
                    var petrol = Child(chunk.SpawnRoot.gameObject, "Petrol").AddComponent<PetrolCanSpawnPoint>();
                    petrol.Weight = 1;
                    petrol.IgnoreBounds = true;
                    // The can goes at x = -5, the inner left lane: 100 units into the start chunk
                    // and 200 units into a pathway.
                    petrol.transform.localPosition = new Vector3(-5, 0, type == ChunkType.Start ? 100 : 200);
                }
                var lengths = new LengthTypeDictionary();
                lengths.Add(chunk.LengthType, new LengthTypeList { PrefabList = new List<GameObject> { chunk.gameObject } });
                // TypeDictionary.Add throws on a duplicate key, so each chunk type can be added
                // only once.
                chunks.TypeDictionary.Add(type, new ChunkTypeList { LengthDictionary = lengths });
            }
            Add<StartChunk>(ChunkType.Start);
            Add<PathwayChunk>(ChunkType.Pathway);
            Add<EndChunk>(ChunkType.End);

            var list = ScriptableObject.CreateInstance<CampaignLevelList>();
            // The six levels, IDs 1 to 6, share the same chunk list and differ only in their ID.
            // Each has an empty spawn requirements dictionary.
            for (int id = 1; id <= 6; id++)
            {
                var level = ScriptableObject.CreateInstance<LevelParameters>();
                level.LevelID = id;
                level.ChunkList = chunks;
                level.SpawnParameters = ScriptableObject.CreateInstance<LevelSpawnParameters>();
                level.SpawnParameters.SpawnRequirementsDictionary = new SpawnRequirementsDictionary();
                level.LevelLength = 1000;
                list.LevelDictionary.Add(id, level);
            }
            return list;
        }

        /// <summary>
        /// The game scene: the race store (vehicle and prefab databases, camera, path manager,
        /// music), the HUD with its boost and back buttons, the swipe input, the result screen and the road.
        /// </summary>
        public static CRGameStore Game()
        {
            Camera();
            var storeGo = new GameObject("CRGameStore");
            // The store stays inactive until its databases, camera handler and path manager are
            // set.
            storeGo.SetActive(false);
            var store = storeGo.AddComponent<CRGameStore>();
            store.MusicSource = storeGo.AddComponent<AudioSource>();
            store.VehicleDB = VehicleData();
            store.PrefabDatabase = Prefabs();
            // The camera handler and the path manager live on root objects of their own, not under
            // the store.
            store.CamHandler = new GameObject("Camera").AddComponent<GarneLia.CameraHandler>();
            store.PathManager = new GameObject("PathManager").AddComponent<PathManager>();
            storeGo.SetActive(true);

            var hudGo = new GameObject("HUD");
            hudGo.SetActive(false);
            var hud = hudGo.AddComponent<CRGameUIRenderer>();
            hud.Root = Child(hudGo, "Root");
            hud.FuelFillImage = Child(hudGo, "Fuel").AddComponent<Image>();
            hud.LivesList = new List<GameObject> { Child(hudGo, "Life1"), Child(hudGo, "Life2"), Child(hudGo, "Life3") };
            hud.LoadPanel = Child(hudGo, "Loading");
            hud.StartingBlocker = Child(hudGo, "Blocker");
            hud.FadeImage = Child(hudGo, "Fade").AddComponent<Image>();
            hud.GaugeParticles = Child(hudGo, "Gauge");
            hud.BoostParticles = Child(hudGo, "BoostFX").AddComponent<ParticleSystem>();
            hud.CountDownText = Child(hudGo, "Countdown");
            // The Boost and Back buttons sit under Root, while the other HUD parts are direct
            // children of the HUD object.
            Button(Child(hud.Root, "Boost"), hud.UseCarBoost);
            Button(Child(hud.Root, "Back"), hud.GoBack);
            hudGo.SetActive(true);

            // The swipes over the screen: left and right change the car's lane.
            var input = new GameObject("GameInput").AddComponent<GameInputControl>();
            input.OnSwipeLeftEvent = new UnityEvent();
            // Each lambda reads store.CurrentVehicle at swipe time, so it steers whichever car is
            // current then. A swipe therefore needs a current vehicle with a driver.
            input.OnSwipeLeftEvent.AddListener(() => store.CurrentVehicle.Driver.SwitchLeft());
            input.OnSwipeRightEvent = new UnityEvent();
            input.OnSwipeRightEvent.AddListener(() => store.CurrentVehicle.Driver.SwitchRight());

            var resultGo = new GameObject("Result");
            resultGo.SetActive(false);
            var result = resultGo.AddComponent<CRGameResultRenderer>();
            // The result screen gets a level list of its own from a new Levels call, with the same
            // six levels as the menu's.
            result.LevelList = Levels();
            result.Canvas = resultGo.AddComponent<Canvas>();
            result.UIRoot = Child(resultGo, "UI");
            result.PodiumRoot = Child(resultGo, "Podium");
            result.VehicleRoot = Child(result.PodiumRoot, "Vehicle").transform;
            result.LevelText = Child(result.UIRoot, "Level").AddComponent<TMPro.TextMeshPro>();
            result.ResultText = Child(result.UIRoot, "Result").AddComponent<TMPro.TextMeshPro>();
            result.StarList = new List<GameObject> { Child(result.UIRoot, "Star1"), Child(result.UIRoot, "Star2"), Child(result.UIRoot, "Star3") };
            result.NextButton = Child(result.UIRoot, "Next");
            Button(result.NextButton, result.PlayNext);
            Button(Child(result.UIRoot, "Replay"), result.Replay);
            Button(Child(result.UIRoot, "Menu"), result.Close);
            resultGo.SetActive(true);

            // Reads the level chosen in the configuration store that the start menu created. When
            // no level is set, the chunk manager gets no chunk list.
            var level = CRConfigurationStore.Instance.LevelParameters;
            var road = new GameObject("ChunkManager");
            // The chunk manager is activated only after its chunk list and view length are set.
            road.SetActive(false);
            var chunks = road.AddComponent<ChunkManager>();
            chunks.ChunkList = level != null ? level.ChunkList : null;
            chunks.ViewMinLength = 500;
            road.SetActive(true);
            return store;
        }

        /// <summary>The unlock scene: the turntable, the block panel and the continue button.</summary>
        public static VehicleUnlockRenderer VehicleUnlock()
        {
            Camera();
            var go = new GameObject("VehicleUnlock");
            go.SetActive(false);
            var reveal = go.AddComponent<VehicleUnlockRenderer>();
            reveal.SpawnRoot = Child(go, "Turntable").transform;
            reveal.BlockPanel = Child(go, "Block").AddComponent<Image>();
            // The unlock scene takes its cars from a prefab database of its own, built fresh by
            // Prefabs.
            reveal.PList = Prefabs();
            reveal.ContinueButton = Child(go, "Continue");
            Button(reveal.ContinueButton, reveal.Close);
            go.SetActive(true);
            return reveal;
        }

        /// <summary>The end game scene (after the last level): each vehicle's cheering model by the spawn point, the block panel and the continue button, hidden until the panel has faded.</summary>
        public static EndGameRenderer EndGame()
        {
            Camera();
            var go = new GameObject("EndGame");
            go.SetActive(false);
            var end = go.AddComponent<EndGameRenderer>();
            end.SpawnPoint = Child(go, "Spawn").transform;
            end.VehicleList = new EndGameRenderer.CheerVehicleDictionary();
            var cheers = Child(go, "Cheers");
            // Creates one cheering object per entry of Vehicles under Cheers, named after its type
            // and keyed by it.
            foreach (var type in Vehicles) end.VehicleList.Add(type, Child(cheers, type.ToString()));
            end.BlockPanel = Child(go, "Block").AddComponent<Image>();
            end.ContinueButton = Child(go, "Continue");
            end.ContinueButton.SetActive(false);
            Button(end.ContinueButton, end.Close);
            go.SetActive(true);
            return end;
        }

        /// <summary>
        /// Adds an Image first unless one is already there, giving the button a graphic. It then
        /// adds a Button whose click calls onClick.
        /// </summary>
        static void Button(GameObject go, UnityAction onClick)
        {
            if (go.GetComponent<Image>() == null) go.AddComponent<Image>();
            go.AddComponent<Button>().onClick.AddListener(onClick);
        }

        /// <summary>
        /// The new object is parented without keeping its world position, so its local position,
        /// rotation and scale start at identity relative to the parent.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
