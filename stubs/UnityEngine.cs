// Stand-in for the Unity engine, which is not rebuilt: the members the scripts call, and Engine,
// which does the engine's part of running them frame by frame. There is no screen or sound device;
// objects keep their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool _destroyed;

        public static void Destroy(Object obj, float t = 0f)
        {
            // A destroy with no delay takes effect at once here; Unity defers it until after the
            // current frame's update loop.
            if (t > 0f) Engine.TimedDestroys.Add((obj, Time.time + t));
            else Engine.DestroyNow(obj);
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null || a._destroyed) && (b is null || b._destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool _awake, _started;
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> _components = new();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects that are not UI objects.
            transform = new RectTransform { gameObject = this, name = name };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            _components.Add(component);
            // Awake waits for the next Engine.Step here, whereas Unity calls it inside
            // AddComponent on an active object.
            if (component is MonoBehaviour behaviour) Engine.Behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public void SetActive(bool value) => _active = value;
        public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new();
        public Transform parent { get; private set; }
        public Quaternion rotation;

        public void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent._children.Remove(this);
            parent._children.Insert(Math.Min(index, parent._children.Count), this);
        }

        public int GetSiblingIndex() => parent._children.IndexOf(this);
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t) => new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        /// <summary>
        /// Angles are stored as given, so Euler(0, -180, 0) keeps y at -180, whereas Unity reports
        /// eulerAngles in the 0 to 360 range, here 180.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new() { eulerAngles = new(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets isPlaying, and nothing clears it; in Unity a non-looping source stops
        /// playing when its clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quitting = true;
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public enum RuntimeInitializeLoadType { BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    // The engine's part of running scripts: one frame a Step.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new();
        internal static readonly List<(Object obj, float time)> TimedDestroys = new();
        public static bool quitting;
        private static bool _loaded;

        public static void Step(float deltaTime)
        {
            if (!_loaded)
            {
                _loaded = true;
                var stubs = typeof(Engine).Assembly.GetName().Name;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs)))
                foreach (var method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) method.Invoke(null, null);
            }

            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var behaviour in Behaviours.Where(b => !b._awake).ToList()) { behaviour._awake = true; Call(behaviour, "Awake"); }
            foreach (var behaviour in Behaviours.Where(b => !b._started).ToList()) { behaviour._started = true; Call(behaviour, "Start"); }
            // Update runs here for behaviours on inactive objects too; Unity skips inactive
            // objects and disabled behaviours.
            foreach (var behaviour in Behaviours.ToList()) if (!behaviour._destroyed) Call(behaviour, "Update");
            PrimeTween.Runner.UpdateAll(deltaTime);
            foreach (var due in TimedDestroys.Where(d => d.time <= Time.time).ToList())
            {
                TimedDestroys.Remove(due);
                DestroyNow(due.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            obj._destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject._components.ToList()) DestroyNow(component);
                foreach (Transform child in gameObject.transform) DestroyNow(child.gameObject);
                gameObject.transform.SetParent(null);
            }
            else if (obj is Component component)
            {
                component.gameObject._components.Remove(component);
                if (component is MonoBehaviour behaviour && Behaviours.Remove(behaviour)) Call(behaviour, "OnDestroy");
            }
        }

        private static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = new(1f, 1f, 1f, 1f);
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}
