// Stand-in for the Unity engine (UnityEngine): the game objects, components, frames, coroutines,
// random numbers and audio that the plug-in calls. No engine runs here; Engine.Step plays one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        public virtual string name { get => _name; set => _name = value; }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            GameObject.Scene.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g is T t ? new[] { t } : g.Components.OfType<T>().ToArray()).ToArray();

        /// <summary>Keeps the object when a new scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target) => ((target as GameObject) ?? (target as Component).gameObject).KeepOnLoad = true;

        /// <summary>Like Unity, the object goes at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // The object stays non-null after it leaves the scene, where Unity's overloaded ==
            // would make it compare equal to null.
            if (go != null && !Engine.Doomed.Contains(go)) Engine.Doomed.Add(go);
        }

        /// <summary>Copies the object and its components; the copy comes out active.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)", false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Component c in original.Components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies shallowly, so a field pointing at another component keeps
                // pointing into the original. Unity points such references into the copy.
                Component cc = (Component)clone.Invoke(c, null);
                cc.gameObject = copy;
                copy.Components.Add(cc);
            }
            // Unity keeps the original's active state, so an inactive prefab gives an inactive
            // clone there. Here every clone is activated, which runs Awake on its components.
            copy.SetActive(true);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal bool KeepOnLoad;
        internal readonly List<Component> Components = new List<Component>();
        readonly HashSet<Component> awoken = new HashSet<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            activeSelf = active;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            Scene.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only this object's components get Awake here, and no OnEnable runs. Unity would also
            // wake children that become active in the hierarchy.
            if (activeInHierarchy) foreach (Component c in Components.ToArray()) Awake(c);
        }

        void Awake(Component c)
        {
            if (awoken.Add(c)) Engine.Call(c, "Awake");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            Components.Add(c);
            if (activeInHierarchy) Awake(c);
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.GetComponent<T>();
                    if (found != null) return found;
                }
            return default;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;
    }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal IEnumerator Routine;
        internal MonoBehaviour Owner;
        internal float Wait;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield now, then on from frame to frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { Routine = routine, Owner = this };
            if (Engine.Advance(c)) Engine.Coroutines.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>The frame loop that the engine would run.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Doomed = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly HashSet<Component> started = new HashSet<Component>();

        internal static void Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);

        internal static bool Advance(Coroutine c)
        {
            if (!c.Routine.MoveNext()) return false;
            c.Wait = c.Routine.Current is WaitForSeconds w ? w.Seconds : 0f;
            return true;
        }

        /// <summary>One frame: Start once, then Update, for active behaviours; then coroutines and destruction.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> live = Object.FindObjectsOfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in live)
                if (started.Add(b)) Call(b, "Start");
            foreach (MonoBehaviour b in live) Call(b, "Update");
            foreach (Coroutine c in Coroutines.ToArray())
            {
                // Only leaving the scene ends a coroutine here, whereas Unity also stops an
                // object's coroutines when the object is deactivated.
                if (!GameObject.Scene.Contains(c.Owner.gameObject)) { Coroutines.Remove(c); continue; }
                c.Wait -= deltaTime;
                if (c.Wait <= 0f && !Advance(c)) Coroutines.Remove(c);
            }
            foreach (GameObject g in Doomed) GameObject.Scene.Remove(g);
            Doomed.Clear();
        }

        public static void Run(float seconds, float deltaTime = 0.1f)
        {
            for (float t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }

        /// <summary>Empties the scene, as loading a new one would.</summary>
        public static void Clear()
        {
            GameObject.Scene.RemoveAll(g => !g.KeepOnLoad);
            Coroutines.RemoveAll(c => !c.Owner.gameObject.KeepOnLoad);
            Doomed.Clear();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// The same seed gives System.Random's sequence, not Unity's, so seeded numbers here don't
        /// match the game's.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static float value => (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => minInclusive >= maxExclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so the maximum is never returned, though Unity's float Range
        /// and Random.value can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public class Gradient { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        /// <summary>The names of the clips played, in order.</summary>
        public static readonly List<string> Played = new List<string>();

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Played.Add(clip?.name);
            Console.WriteLine($"[Audio] {clip?.name} at {position}");
        }
    }

    /// <summary>A bundle file here is text: one clip name a line.</summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        string[] clipNames;

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!System.IO.File.Exists(path)) return null;
            AssetBundle b = new AssetBundle { name = System.IO.Path.GetFileName(path) };
            b.clipNames = System.IO.File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            loaded.Add(b);
            return b;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects) => loaded.Clear();

        public T[] LoadAllAssets<T>() where T : Object, new() =>
            typeof(T) == typeof(AudioClip) ? clipNames.Select(n => new T { name = n }).ToArray() : new T[0];
    }
}

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
    }
}
