/*
 * Builds the Planet scene: Register gives EngineHost a builder that constructs a PlanetScene. The
 * constructor adds each component on its own child of an inactive root and sets the references
 * between them by field name through PlanetScenes.Set. It then lets Wire give every still-empty
 * serialized reference of the Planet components a fresh object. Last, it moves the welcome
 * buttons, leaves the answer and question buttons non-interactable, hooks the continue click and
 * activates the root, so components wake with their references in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cynero.MK.Planet;
using PeldaNor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>The Planet content's entry scene, built as Unity would load it (see PlanetScene).</summary>
    public static class PlanetScenes
    {
        public const string EntryScene = "Planet";

        public static void Register()
        {
            EngineHost.RegisterScene(EntryScene, () => new PlanetScene());
        }

        public static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }

        /// <summary>
        /// Casts the field's value to T; a value of another type throws InvalidCastException.
        /// </summary>
        public static T Get<T>(object target, string field) { return (T)Field(target, field).GetValue(target); }

        static FieldInfo Field(object target, string name)
        {
            // Walks from the runtime type up through its base types, so private fields declared on
            // a base class are found too. When a name is declared more than once, the most derived
            // declaration wins.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            // No type in the chain declares the name, so MissingFieldException names the runtime
            // type and the field.
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }

    /// <summary>The Planet scene's objects (the entry scene), each reference set as the scene sets it, then activated.</summary>
    public class PlanetScene
    {
        public readonly GameObject Root = new GameObject("Planet");
        public readonly PlanetRenderer Planet;
        public readonly CameraController Camera;
        public readonly VehicleController Vehicle;
        public readonly QuestionRenderer Question;
        public readonly AnswerRenderer[] Answers = new AnswerRenderer[3];
        public readonly QuestionButtonRenderer QuestionButton;
        public readonly InitialInfoRenderer Intro;
        public readonly PlanetPlayButtonRenderer Continue;
        public readonly FinishRestartRenderer Finish;
        /// <summary>
        /// Not held by the scene: each access reads PlanetStore.Instance.
        /// </summary>
        public PlanetStore Store { get { return PlanetStore.Instance; } }

        public PlanetScene()
        {
            // Everything below is added under the inactive root, so no component wakes until the
            // root is activated at the end.
            Root.SetActive(false);
            var effects = Add<MasterEffectsController>("Effects");
            effects.Effects = new List<EffectController>();
            effects.AnimatorController = new List<AnimatorParameterController>();
            effects.Curve = new AnimationCurve();
            var globe = Add<MeshFilter>("Globe");
            // The globe mesh has only bounds: a 2-unit cube around the origin.
            globe.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 2) };
            // Execution order -300: the planet renderer starts and registers first.
            Planet = Add<PlanetRenderer>("PlanetRenderer");
            PlanetScenes.Set(Planet, "m_MasterEffects", effects);
            PlanetScenes.Set(Planet, "m_PlanetTransform", globe.transform);
            PlanetScenes.Set(Planet, "m_MusicRenderer", Add<PlanetBackgroundMusicRenderer>("Music"));
            Camera = Add<CameraController>("Camera");
            Vehicle = Add<VehicleController>("Vehicle");
            PlanetScenes.Set(Camera, "m_PlanetRenderer", Planet);
            PlanetScenes.Set(Camera, "m_Target", Vehicle.transform);
            PlanetScenes.Set(Camera, "m_GlobeSpeedCurve", new AnimationCurve(new Keyframe(0, 360), new Keyframe(1, 360)));
            PlanetScenes.Set(Vehicle, "m_CameraController", Camera);
            PlanetScenes.Set(Vehicle, "m_PlanetRenderer", Planet);
            var route = Add<RouteRenderer>("Route");
            var routeMesh = Add<MeshRenderer>("RouteMesh");
            routeMesh.sharedMaterial = new Material((Shader)null);
            PlanetScenes.Set(route, "_RouteRenderer", routeMesh);
            PlanetScenes.Set(Vehicle, "m_RouteRenderer", route);
            var mascot = Add<PlanetMascotRenderer>("Mascot");
            PlanetScenes.Set(mascot, "m_SleepWaitTime", 600f);
            Question = Add<QuestionRenderer>("Question");
            for (int i = 0; i < Answers.Length; i++)
            {
                var answer = Answers[i] = Add<AnswerRenderer>("Answer" + i);
                var button = answer.gameObject.AddComponent<Button>();
                button.interactable = false;
                // Each answer's button starts non-interactable and calls PickAnswer when clicked.
                button.onClick.AddListener(answer.PickAnswer);
                PlanetScenes.Set(answer, "m_Animator", answer.gameObject.AddComponent<Animator>());
                PlanetScenes.Set(answer, "m_MascotRenderer", mascot);
            }
            // The question gets the same array that the scene exposes as Answers.
            PlanetScenes.Set(Question, "m_Answers", Answers);
            QuestionButton = Add<QuestionButtonRenderer>("QuestionButton");
            Intro = Add<InitialInfoRenderer>("Intro");
            PlanetScenes.Set(Intro, "m_Effects", effects);
            Continue = Add<PlanetPlayButtonRenderer>("Continue");
            Finish = Add<FinishRestartRenderer>("Finish");
            // Only components in PlanetStore's namespace are wired. ToList takes them before Wire
            // adds children and components, so the newly made objects are not wired in turn. The
            // welcome buttons moved below come from this step when their fields were empty.
            foreach (var c in Root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Namespace == typeof(PlanetStore).Namespace).ToList())
                Wire(c);
            // The welcome's buttons stand on its page, and hide with it.
            foreach (var name in new[] { "m_PreviousButton", "m_NextButton", "m_TouchButton" })
                PlanetScenes.Get<Button>(Intro, name).transform.SetParent(PlanetScenes.Get<Transform>(Intro, "_Root"));
            PlanetScenes.Get<Button>(QuestionButton, "m_Button").interactable = false;
            // Continue's _Root is read as a Button, and its click is forwarded to
            // ProcessButtonClick.
            PlanetScenes.Get<Button>(Continue, "_Root").onClick.AddListener(Continue.ProcessButtonClick);
            Root.SetActive(true);
        }

        T Add<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(Root.transform);
            return go.AddComponent<T>();
        }

        /// <summary>Every serialized object reference still empty gets an object of its own.</summary>
        static void Wire(MonoBehaviour c)
        {
            // Goes from the runtime type up to, but not including, MonoBehaviour; DeclaredOnly
            // visits each field once, on the type that declares it.
            for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Skips fields that are neither public nor marked [SerializeField], and any
                    // field already holding a value.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                    var type = f.FieldType;
                    // Each call makes a child of c named after the field.
                    GameObject Child() { var go = new GameObject(f.Name); go.transform.SetParent(c.transform); return go; }
                    object value = null;
                    // A GameObject field gets a new child, and a Transform field gets that child's
                    // transform. An AudioClip field gets one second of mono sound, and any other
                    // Component type gets a child carrying that component; for example, a Button
                    // field m_Button gets a child m_Button with a Button. Fields of other types
                    // stay null.
                    if (type == typeof(GameObject)) value = Child();
                    else if (type == typeof(Transform)) value = Child().transform;
                    else if (type == typeof(AudioClip)) value = AudioClip.Create(f.Name, 44100, 1, 44100, false);
                    else if (typeof(Component).IsAssignableFrom(type)) value = Child().AddComponent(type);
                    if (value != null) f.SetValue(c, value);
                }
        }
    }
}
