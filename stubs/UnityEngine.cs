// Stand-in for the game engine UnityEngine, which can't be had here: the plain part of each member
// that the plug-in and the game's stand-ins call. Time.Advance is the stand-in's own: the host
// moves the game clock on with it, as the engine's frames would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Each component is copied field by field with MemberwiseClone, so lists and other
        /// references stay shared with the original; Unity's Instantiate also copies serialized
        /// fields and child objects.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Object component in original.components)
                copy.Attach((Component)component.MemberwiseClone());
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here, and OnDestroy runs right away. Unity puts the
        /// destruction off until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.SendMessage("OnDestroy");
            }
            else if (obj is GameObject gameObject)
            {
                foreach (var c in gameObject.components.ToArray())
                    Destroy(c);
                GameObject.live.Remove(gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "")
        {
            this.name = name;
            live.Add(this);
        }

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            component.SendMessage("Awake");
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public static GameObject Find(string name) => live.Find(g => g.name == name);
    }

    /// <summary>
    /// SendMessage here calls the method on this component alone, while Unity's SendMessage calls
    /// it on every MonoBehaviour of the GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        /// <summary>Runs the component's own method of that name, a private one too.</summary>
        internal void SendMessage(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            Time.Resume(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        private static readonly List<Coroutine> waiting = new List<Coroutine>();
        public static float time { get; private set; }

        /// <summary>Runs a coroutine to its next yield; a WaitForSeconds holds it that long.</summary>
        internal static void Resume(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
                return;
            coroutine.resumeAt = time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0f);
            waiting.Add(coroutine);
        }

        /// <summary>Moves the game clock on and resumes the coroutines whose wait is over.</summary>
        public static void Advance(float seconds)
        {
            time += seconds;
            foreach (var coroutine in waiting.FindAll(c => c.resumeAt <= time))
            {
                waiting.Remove(coroutine);
                Resume(coroutine);
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        private readonly ContactPoint[] contacts;
        public Collision(params ContactPoint[] contacts) => this.contacts = contacts;
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble never returns 1 here, whereas Unity's Random.value can return 1.0.
        /// </summary>
        public static float value => (float)random.NextDouble();
    }
}
