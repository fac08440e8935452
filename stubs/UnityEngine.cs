// Stand-in for the Unity engine: the members that src/ and host/ call. host/Program.cs runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Copies the object and its children, pointing references inside it at the copies.
        public static T Instantiate<T>(T original) where T : Object {
            Dictionary<Object, Object> map = new();
            GameObject.Copy((original as Component)?.gameObject ?? original as GameObject, map);
            foreach (KeyValuePair<Object, Object> pair in map) {
                foreach (FieldInfo f in pair.Key.GetType().GetFields(All)) {
                    object v = f.GetValue(pair.Key);
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        f.SetValue(pair.Value, v is Object o && map.ContainsKey(o) ? map[o] : v);
                }
            }
            GameObject.world.AddRange(map.Values.OfType<GameObject>());
            foreach (Component c in map.Values.OfType<Component>())
                c.Run("Awake");
            return (T)map[original];
        }

        /// <summary>
        /// Removes the object at once, whereas Unity destroys it at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject g) {
            GameObject.world.Remove(g);
            foreach (Transform child in g.transform)
                Destroy(child.gameObject);
            g.transform.SetParent(null);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().LastOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.world.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        // The live objects, oldest first; prefabs are not among them.
        internal static readonly List<GameObject> world = new();
        internal readonly List<Component> components = new();
        public readonly Transform transform;
        public string name;
        Scene ownScene;

        /// <summary>
        /// Unlike Unity, where a new GameObject is live in the active scene at once, this one stays
        /// out of the world, so finds skip it and Awake does not run; only Instantiate's copies
        /// join the world.
        /// </summary>
        public GameObject(string name = "GameObject") {
            this.name = name;
            transform = (Transform)Attach(new Transform());
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene { get => transform.parent?.gameObject.scene ?? ownScene; internal set => ownScene = value; }
        /// <summary>
        /// No OnEnable or OnDisable runs here, as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        Component Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (world.Contains(this) && activeInHierarchy)
                c.Run("Awake");
            return c;
        }

        internal static GameObject Copy(GameObject original, Dictionary<Object, Object> map) {
            GameObject copy = new GameObject { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in original.transform)
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Run(string message) =>
            GetType().GetMethod(message, All, Type.EmptyTypes)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Transform : Component, System.Collections.IEnumerable
    {
        readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localScale = Vector3.one;
        public System.Collections.IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }
    public struct Vector3 { public float x, y, z; public static Vector3 one => new() { x = 1, y = 1, z = 1 }; }
    public enum KeyCode { None, P }
    public class SerializeField : Attribute { }
    public class SpaceAttribute : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public static class Input
    {
        public static KeyCode key; // pressed in this frame, set by the start
        public static bool GetKeyDown(KeyCode k) => k == key;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        public static int Range(int min, int max) => random.Next(min, max);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; public int handle; }
}
