// A stand-in for the Unity engine, not Unity: the engine loop, clock, keyboard, preferences and scene
// loading. Engine is the host's side, which only the console start and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal const float FrameTime = 1f / 60;
        public static string Scene { get; private set; }
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroying = new List<Object>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static string loading;
        static readonly List<Routine> _routines = new List<Routine>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly List<(KeyCode key, bool down)> _keys = new List<(KeyCode, bool)>();
        static bool _building;

        class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Steps;
            public int Frame;
            public float Time;
        }

        public static void AddScene(string name, Action build) => _scenes[name] = build;

        // A template that Instantiate copies; the scene never updates or finds it.
        public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

        // Components on active scene objects.
        public static List<T> Find<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();

        public static void Press(KeyCode key) => _keys.Add((key, true));

        public static void Release(KeyCode key) => _keys.Add((key, false));

        // The builder sets every field first, as a scene file does; then the scene wakes.
        public static void LoadScene(string name)
        {
            // Objects of the old scene are only flagged destroyed; no OnDisable or OnDestroy runs,
            // unlike Unity, which calls them when a scene unloads.
            objects.ForEach(o => { o.destroyed = true; o.components.ForEach(c => c.destroyed = true); });
            objects.Clear();
            invokes.Clear();
            _routines.Clear();
            destroying.Clear();
            Scene = name;
            _building = true;
            _scenes[name]();
            _building = false;
            objects.Where(o => o.transform.parent == null).ToList().ForEach(Wake);
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += FrameTime;
            Input.down.Clear();
            Input.up.Clear();
            foreach (var (key, down) in _keys)
            {
                if (down) Input.held.Add(key); else Input.held.Remove(key);
                (down ? Input.down : Input.up).Add(key);
            }
            _keys.Clear();

            List<MonoBehaviour> live = Find<MonoBehaviour>();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            live.ForEach(b => { if (Alive(b)) Call(b, "Update"); });
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.owner) Call(i.owner, i.method);
            }
            foreach (Routine r in _routines.ToList())
            {
                if (!Alive(r.Owner)) _routines.Remove(r);
                else if (Time.frameCount >= r.Frame && Time.time >= r.Time) Step(r);
            }
            live.ForEach(b => { if (Alive(b)) Call(b, "LateUpdate"); });

            destroying.ToList().ForEach(DestroyNow);
            destroying.Clear();
            if (loading != null)
            {
                string scene = loading;
                loading = null;
                LoadScene(scene);
            }
        }

        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            Behaviours(go).ToList().ForEach(Enable);
        }

        internal static void Enable(MonoBehaviour b)
        {
            if (_building) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            Call(b, "OnEnable");
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { Owner = owner, Steps = steps };
            _routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            if (!r.Steps.MoveNext())
            {
                _routines.Remove(r);
                return;
            }
            r.Frame = Time.frameCount + 1;
            r.Time = r.Steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go)
        {
            return go.components.OfType<MonoBehaviour>()
                .Concat(go.transform.Cast<Transform>().Where(t => t.gameObject.active).SelectMany(t => Behaviours(t.gameObject)));
        }

        static bool Alive(MonoBehaviour b) => b && b.gameObject.activeInHierarchy;

        // Scripts' lifecycle methods are private, so they are found by name, as Unity does.
        static void Call(MonoBehaviour b, string method)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Removal calls no OnDisable or OnDestroy here, unlike Unity's Destroy.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform) DestroyNow(child.gameObject);
                g.transform.parent = null;
                objects.Remove(g);
                g.components.ForEach(c => c.destroyed = true);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed 1/60 s per frame whatever real time passes, unlike Unity, where time and
        /// deltaTime follow the measured frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        internal static int frameCount { get; set; }
    }

    /// <summary>
    /// Only the six keys the game binds, unlike Unity's KeyCode, which covers the whole keyboard
    /// and mouse.
    /// </summary>
    public enum KeyCode { None, A, C, D, S, W, Space }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // The stand-in has one clock, so real time is engine time.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    // Kept for the run only.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> _values = new Dictionary<string, int>();

        public static int GetInt(string key) => _values.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => _values[key] = value;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets the flag the host loop reads, unlike Unity, where a built player exits.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.Scene };

        // Loads at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.loading = sceneName;
    }
}
