// A plain stand-in for the Unity engine, not the engine: only what the game, the example and the
// tests call, so that the game's scripts compile and run here. Art is a name only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Copies a GameObject with its components and children; assets stay shared.
        public static T Instantiate<T>(T original) where T : Object => (T)(object)((GameObject)(object)original).Copy();

        // Only objects active in the hierarchy are found; a disabled behaviour on one still is.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            AddComponent<Transform>();
        }

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable runs, as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Awake runs here even on an inactive object, whereas Unity defers it until the object
            // is activated.
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal GameObject Copy()
        {
            // A copy keeps the plain name, where Unity appends (Clone). Its components are cloned
            // member by member without Awake, which Unity runs on an active instance.
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.components = components.Select(c => c.CopyTo(copy)).ToList();
            copy.transform.children = new List<Transform>();
            foreach (var child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Itself and its active children, depth first.
        public T[] GetComponentsInChildren<T>() => InChildren<T>(transform).ToArray();

        static IEnumerable<T> InChildren<T>(Transform t) =>
            t.gameObject.components.OfType<T>().Concat(t.children.Where(c => c.gameObject.activeSelf).SelectMany(InChildren<T>));

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine through: a wait does not delay it.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }

        public static void print(object message) => Debug.Log(message);
    }

    // Its position is world space and its own: children do not follow their parent.
    public class Transform : Component
    {
        public Vector3 position, localEulerAngles;
        /// <summary>
        /// rotation and localEulerAngles are separate fields here, unlike Unity, where both
        /// describe one rotation.
        /// </summary>
        public Quaternion rotation;
        public Transform parent { get; private set; }
        internal List<Transform> children = new List<Transform>();

        public Vector3 forward
        {
            get
            {
                double yaw = rotation.eulerAngles.y * Math.PI / 180, pitch = rotation.eulerAngles.x * Math.PI / 180;
                return new Vector3((float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)-Math.Sin(pitch), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
            }
        }

        public void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            // A null parent throws here, whereas Unity's SetParent(null) moves the object to the
            // root.
            value.children.Add(this);
        }

        public Transform Find(string path) =>
            path.Split('/').Aggregate(this, (t, part) => t?.children.FirstOrDefault(c => c.gameObject.name == part));
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        // The angle from one direction to the other, negative when it turns clockwise seen from axis.
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float cos = Math.Clamp(Dot(from, to) / (from.magnitude * to.magnitude), -1, 1);
            var cross = new Vector3(from.y * to.z - from.z * to.y, from.z * to.x - from.x * to.z, from.x * to.y - from.y * to.x);
            return (float)(Math.Acos(cos) * 180 / Math.PI) * (Dot(axis, cross) < 0 ? -1 : 1);
        }

        float magnitude => (float)Math.Sqrt(Dot(this, this));
        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Time
    {
        public static float deltaTime, timeScale = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// A fixed current folder, unlike Unity's per-platform data path; the tests overwrite it.
        /// </summary>
        public static string persistentDataPath = ".";
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Fields);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Fields);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives the first active Camera, where Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        // Relative to the camera: only logged.
        public Vector3 WorldToScreenPoint(Vector3 position) => position - transform.position;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }

    // Unity's frame loop: Unity calls these private methods of each behaviour by name.
    public static class Engine
    {
        public static void RunFrame(float seconds)
        {
            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            Time.deltaTime = seconds * Time.timeScale;
            foreach (var behaviour in Live())
            {
                Call(behaviour, "Update");
            }
        }

        public static void Send(string message, params object[] args)
        {
            foreach (var behaviour in GameObject.All.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, message, args);
            }
        }

        public static void NewScene() => GameObject.All.Clear();

        static List<MonoBehaviour> Live() =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();

        internal static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
    }
}
