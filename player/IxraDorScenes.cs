using System;
using System.Reflection;
using Forge.Unity.IxraDor;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the IxraDor content's entry scene holds, built as Unity would load it: the
    /// ApplicationController (with its state machine animator) and its data assets, two story
    /// levels and their fishes, every other scene reference an object of its own.
    /// </summary>
    public static class IxraDorScenes
    {
        public const string EntryScene = "IxraDor";

        public static void Register()
        {
            EngineHost.RegisterScene(EntryScene, () => Entry(ApplicationController.GameVersionType.Normal));
        }

        public static ApplicationController Entry(ApplicationController.GameVersionType version)
        {
            LevelsTable levels; FishesTable fishes;
            Tables(out levels, out fishes);
            var go = new GameObject("ApplicationController", typeof(Animator));
            go.SetActive(false);
            var app = go.AddComponent<ApplicationController>();
            Set(app, "levelsTable", levels);
            Set(app, "fishesTable", fishes);
            Wire(app);
            Set(app, "gameVersionType", version);
            var flow = typeof(ApplicationController).GetNestedType("PersistentData", BindingFlags.NonPublic);
            Set(app, "persistentFlowData", Activator.CreateInstance(flow, new object[] { "flow" }));
            go.SetActive(true);
            return app;
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Set(object target, string field, object value)
        {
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
            Type[] kind = c.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(GameObject)) value = Child(c.gameObject, f.Name, kind);
                else if (ft == typeof(Transform)) value = Child(c.gameObject, f.Name, kind).transform;
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    var go = Child(c.gameObject, f.Name, kind);
                    if (typeof(UIObject).IsAssignableFrom(ft)) go.AddComponent<Animator>();
                    if (typeof(AnimalCardUI).IsAssignableFrom(ft)) go.AddComponent<Button>();
                    var made = go.AddComponent(ft);
                    value = ft.Namespace.StartsWith("Forge") ? Wire(made) : made;
                }
                else if (ft.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType())) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft == typeof(string)) value = "";
                else if (ft == typeof(Material)) value = new Material((Shader)null);
                else if (typeof(ScriptableObject).IsAssignableFrom(ft)) value = ScriptableObject.CreateInstance(ft);
                else if (typeof(RuntimeAnimatorController).IsAssignableFrom(ft)) value = Activator.CreateInstance(ft, true);
                if (value != null) f.SetValue(c, value);
            }
            return c;
        }

        static AnimationCurve Flat(float value) { return new AnimationCurve(new Keyframe(0f, value), new Keyframe(10f, value)); }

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
        /// grow with difficulty, one target, no NPC, a compass.</summary>
        static void Tables(out LevelsTable levels, out FishesTable fishes)
        {
            levels = ScriptableObject.CreateInstance<LevelsTable>();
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
            fishes.fishesList = new[] { Fish(FishesTable.FishType.Crab, "CRAB_NAME"), Fish(FishesTable.FishType.Turtle, "TURTLE_NAME") };
        }
    }
}
