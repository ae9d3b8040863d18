/*
 * Builds the IxraDor scenes in code and registers them with EngineHost under four scene names.
 * Many of the fields these components need are private, so Set writes fields by reflection. Wire
 * fills each still-empty serialized reference with a new child object, component, array or asset,
 * recursing into components whose namespace starts with Forge. Builders assign the references they
 * care about with Set first and call Wire afterwards, because Wire skips fields that already hold
 * a value. Menu reads the fishes table through ApplicationController.GetInstance, so the entry
 * scene must be built before it.
 */
using System;
using System.Reflection;
using Forge.Unity.IxraDor;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the IxraDor content's scenes hold, built as Unity would load them. The entry scene: the
    /// ApplicationController (with its state machine animator) and its data assets, two story
    /// levels and their fishes, every other scene reference an object of its own. The game scene
    /// (its loader's scene field names GameScene), the menu scene (MenuScene) and the AR scene
    /// (ARScene).
    /// </summary>
    public static class IxraDorScenes
    {
        public const string EntryScene = "IxraDor";
        public const string GameScene = "IxraDor_Game";
        public const string MenuScene = "IxraDor_Menu";
        public const string ARScene = "IxraDor_AR";

        public static void Register()
        {
            // The entry scene always builds the Normal game version.
            EngineHost.RegisterScene(EntryScene, () => Entry(ApplicationController.GameVersionType.Normal));
            EngineHost.RegisterScene(GameScene, () => Game());
            EngineHost.RegisterScene(MenuScene, () => Menu());
            EngineHost.RegisterScene(ARScene, () => AR());
        }

        /// <summary>The game scene: GameManager with waypoints behind the player, the player's view
        /// frustum and camera, the fish prefab and the GameUI.</summary>
        public static GameManager Game()
        {
            var scene = new GameObject("GameScene");
            scene.SetActive(false);
            // The Prefabs child is inactive, so the fish template under it never runs.
            var prefabs = Child(scene, "Prefabs");
            prefabs.SetActive(false);
            var fishPrefab = Child(prefabs, "Fish", typeof(Animator)).AddComponent<Fish>();

            var waypoints = Child(scene, "Waypoints").AddComponent<WaypointsManager>();
            var row = Child(waypoints.gameObject, "Row");
            // Creates four waypoints that accept only small fish. For i from 0 to 3, the positions
            // are (-9, 0, -20), (-3, 4, -21), (3, 0, -24) and (9, 4, -29): x steps by 6, y
            // alternates between 0 and 4, and z drops by i squared.
            for (int i = 0; i < 4; i++)
            {
                var point = Child(row, "Waypoint" + i).AddComponent<Waypoint>();
                point.acceptedFishSize = FishesTable.FishSizeMask.Small;
                point.transform.position = new Vector3(i * 6f - 9f, i % 2 * 4f, -20f - i * i);
            }

            var player = Child(scene, "Player").AddComponent<Player>();
            // Wire names each child after its field, so the frustum's sphere object already exists
            // by the time it is looked up below.
            var frustum = Wire(Child(player.gameObject, "Frustum").AddComponent<FrustumPyramid>());
            frustum.transform.Find("frustumSphere").gameObject.AddComponent<MeshFilter>();
            frustum.GetCamera().gameObject.AddComponent<MoveCamera>();
            Set(player, "frustumPyramid", frustum);
            // The CanvasLayer object is created with a RectTransform and a BoxCollider, and its
            // transform becomes the player's playerTransform.
            Set(player, "playerTransform", Child(player.gameObject, "CanvasLayer", typeof(RectTransform), typeof(BoxCollider)).transform);

            // The UI root is not parented under the scene object, so it is activated separately,
            // after the scene.
            var uiRoot = new GameObject("GameUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            uiRoot.SetActive(false);
            uiRoot.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
            var ui = Wire(uiRoot.AddComponent<GameUI>());
            // infoPanel and gameAreaBounding are children that Wire made from GameUI's fields. The
            // root has a RectTransform, so Wire gave them RectTransforms too, which makes the cast
            // below valid.
            uiRoot.transform.Find("infoPanel").gameObject.AddComponent<Button>();
            ((RectTransform)uiRoot.transform.Find("gameAreaBounding")).sizeDelta = new Vector2(400f, 300f);

            var game = Child(scene, "GameManager").AddComponent<GameManager>();
            // These four references are set before the Wire call below, so Wire leaves them alone
            // and fills only the manager's other references.
            Set(game, "waypointsManager", waypoints);
            Set(game, "fishPrefab", fishPrefab);
            Set(game, "player", player);
            Set(game, "gameUI", ui);
            Wire(game);
            scene.SetActive(true);
            uiRoot.SetActive(true);
            return game;
        }

        /// <summary>The menu scene: the diorama with one bound creature per fish of the table, and the
        /// main menu UI.</summary>
        public static DioramaManager Menu()
        {
            var diorama = new GameObject("Diorama");
            diorama.SetActive(false);
            var manager = diorama.AddComponent<DioramaManager>();
            var bindings = new System.Collections.Generic.List<FishBinding>();
            // Needs the ApplicationController from the entry scene. It creates one FishView per
            // fish in the table, named after the fish type and given an Animator and a
            // BoxCollider.
            foreach (var fish in ApplicationController.GetInstance().GetFishesTable().fishesList)
            {
                var view = Wire(Child(diorama, fish.type + "View", typeof(Animator), typeof(BoxCollider)).AddComponent<FishView>());
                bindings.Add(new FishBinding { fishView = view, fishType = fish.type });
            }
            // The binding list is set before Wire, so Wire does not replace it.
            Set(manager, "_fishesBindList", bindings);
            var ui = new GameObject("MainMenuUI", typeof(RectTransform), typeof(Canvas));
            ui.SetActive(false);
            Set(manager, "mainUI", Wire(ui.AddComponent<MainMenuUI>()));
            Wire(manager);
            ui.SetActive(true);
            diorama.SetActive(true);
            return manager;
        }

        /// <summary>The AR scene: the AR manager and its UI (tutorial popup and the rest).</summary>
        public static ARManager AR()
        {
            var scene = new GameObject("ARScene");
            scene.SetActive(false);
            var ar = scene.AddComponent<ARManager>();
            ar.uiManager = Wire(Child(scene, "ARUI", typeof(RectTransform), typeof(Canvas)).AddComponent<ARUI>());
            scene.SetActive(true);
            return ar;
        }

        public static ApplicationController Entry(ApplicationController.GameVersionType version)
        {
            // The tables are stored before Wire(app), so Wire does not replace them with empty
            // assets.
            LevelsTable levels; FishesTable fishes;
            Tables(out levels, out fishes);
            var go = new GameObject("ApplicationController", typeof(Animator));
            go.SetActive(false);
            var app = go.AddComponent<ApplicationController>();
            Set(app, "levelsTable", levels);
            Set(app, "fishesTable", fishes);
            Wire(app);
            // Wire does not fill enum fields, so the version can be set after it.
            Set(app, "gameVersionType", version);
            // PersistentData is a non-public nested type of ApplicationController, so it is found
            // and constructed by reflection with "flow" as its one constructor argument.
            var flow = typeof(ApplicationController).GetNestedType("PersistentData", BindingFlags.NonPublic);
            Set(app, "persistentFlowData", Activator.CreateInstance(flow, new object[] { "flow" }));
            go.SetActive(true);
            return app;
        }

        /// <summary>
        /// DeclaredOnly limits each lookup to fields declared by that one type, so callers walk the
        /// base types themselves to reach inherited private fields.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Set(object target, string field, object value)
        {
            // Sets the first field with this name found from the target's own type upward, so a
            // derived field hides a base field of the same name. When no type declares it, a
            // MissingFieldException names the target's type and the field.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
            var f = t.GetField(field, Fields);
            if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Fills a component's empty scene references as the scene holds them: a child object per
        /// component or GameObject field (UI objects with their Animator, the game's own components
        /// wired in turn), empty arrays, new assets.
        /// </summary>
        public static T Wire<T>(T c) where T : Component
        {
            // Children of a UI component get a RectTransform so they stay inside the UI layout.
            // Other components' children get a plain Transform.
            Type[] kind = c.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            // Walks from c's type up to, but not including, MonoBehaviour, so c must derive from
            // MonoBehaviour.
            for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                // Fills only the fields Unity would serialize: public or marked SerializeField,
                // and not NonSerialized. Fields that already hold a value are left as they are.
                if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(GameObject)) value = Child(c.gameObject, f.Name, kind);
                else if (ft == typeof(Transform)) value = Child(c.gameObject, f.Name, kind).transform;
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    var go = Child(c.gameObject, f.Name, kind);
                    // UIObject fields get an Animator, and AnimalCardUI fields a Button, before
                    // the component itself is added.
                    if (typeof(UIObject).IsAssignableFrom(ft)) go.AddComponent<Animator>();
                    if (typeof(AnimalCardUI).IsAssignableFrom(ft)) go.AddComponent<Button>();
                    var made = go.AddComponent(ft);
                    // Components from Forge namespaces are wired in turn, so their own references
                    // get filled as well. Others stay exactly as added.
                    value = ft.Namespace.StartsWith("Forge") ? Wire(made) : made;
                }
                else if (ft.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType())) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft == typeof(string)) value = "";
                else if (ft == typeof(Material)) value = new Material((Shader)null);
                else if (typeof(ScriptableObject).IsAssignableFrom(ft)) value = ScriptableObject.CreateInstance(ft);
                else if (typeof(RuntimeAnimatorController).IsAssignableFrom(ft)) value = Activator.CreateInstance(ft, true);
                // Fields of any other type, such as enums, numbers or abstract components, keep
                // their current value.
                if (value != null) f.SetValue(c, value);
            }
            return c;
        }

        /// <summary>
        /// Builds a curve with the same value at 0 and at 10, so it stays constant across that
        /// span.
        /// </summary>
        static AnimationCurve Flat(float value) { return new AnimationCurve(new Keyframe(0f, value), new Keyframe(10f, value)); }

        /// <summary>
        /// Every fish is Small, and each range has equal ends, for instance 3 to 3 for the waypoint
        /// count and 30 to 30 for floatTimeRange.
        /// </summary>
        static FishesTable.FishData Fish(FishesTable.FishType type, string key)
        {
            return new FishesTable.FishData
            {
            type = type, size = FishesTable.FishSizeMask.Small, nameLocKey = key, lockableObject = new LockableObject("fish_" + type),
            maxNumberOfWaypointsRange = new Vector2(3f, 3f), floatTimeRange = new Vector2(30f, 30f),
            numberOfRightPoseRange = new Vector2(10f, 10f), waitPoseTimeRange = new Vector2(1f, 1f), rightPoseTimeRange = new Vector2(2f, 2f)
            };
        }

        /// <summary>The data assets: two story levels (Crab at difficulty 1, then Turtle at 3); curves
        /// grow with difficulty, one target, no NPC, a compass; each fish's prefab a view (kept across loads).</summary>
        static void Tables(out LevelsTable levels, out FishesTable fishes)
        {
            levels = ScriptableObject.CreateInstance<LevelsTable>();
            // Every AnimationCurve field of LevelsTable first gets a curve rising from 0 at 0 to 1
            // at 10. The Set calls below then override the chosen curves; engagementTime, for
            // example, runs from 1 at 0 to 3 at 10.
            foreach (var f in typeof(LevelsTable).GetFields(Fields))
            if (f.FieldType == typeof(AnimationCurve)) f.SetValue(levels, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(10f, 1f)));
            Set(levels, "engagementTime", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(10f, 3f)));
            Set(levels, "fishTargetNumber", Flat(1f));
            Set(levels, "maxNumberOfNPCs", Flat(0f));
            Set(levels, "compassOrSonar", Flat(1f));
            Set(levels, "cameraCooldownTime", Flat(1f));
            Set(levels, "numberOfRightPoseMultiplier", Flat(0.1f));
            Set(levels, "starsRevenueMultiplier", Flat(3f));
            levels.levels = new[]
            {
            new LevelsTable.Level { lockableObject = new LockableObject("level_1"), targetType = FishesTable.FishType.Crab, difficultyLevel = 1 },
            new LevelsTable.Level { lockableObject = new LockableObject("level_2"), targetType = FishesTable.FishType.Turtle, difficultyLevel = 3 }
            };
            fishes = ScriptableObject.CreateInstance<FishesTable>();
            // Crab and Turtle are the two target types of the levels above.
            fishes.fishesList = new[] { Fish(FishesTable.FishType.Crab, "CRAB_NAME"), Fish(FishesTable.FishType.Turtle, "TURTLE_NAME") };
            var prefabs = new GameObject("FishPrefabs");
            prefabs.SetActive(false);
            // The template holder is inactive and kept across loads, so the shared view neither
            // runs nor disappears when a scene changes.
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
            var view = Wire(Child(prefabs, "FishView", typeof(Animator), typeof(BoxCollider)).AddComponent<FishView>());
            // Every fish uses the same FishView template as its prefab.
            foreach (var data in fishes.fishesList) data.fishPrefab = view;
        }
    }
}
