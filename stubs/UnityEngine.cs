// Stand-in for the Unity engine: objects with components, positions as translations only, and
// the messages that behaviours get.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only null gives false here; in Unity a destroyed object also converts to false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null, true);

        // Both callers keep the world position.
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            // instantiateInWorldSpace is ignored and the world position always kept; in Unity,
            // false keeps the local position under the new parent.
            GameObject copy = original.Copy(parent);
            copy.name += "(Clone)";
            copy.transform.position = original.transform.position;
            copy.Wake();
            return copy;
        }

        public static T[] FindObjectsOfType<T>() =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            // Behaviours through their pointer constructor.
            object[] pointer = typeof(T).IsSubclassOf(typeof(MonoBehaviour)) ? new object[] { IntPtr.Zero } : null;
            T component = (T)Activator.CreateInstance(typeof(T), pointer);
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        public void BroadcastMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false))
                behaviour.Send(methodName);
        }

        // Awake once when first active, then OnEnable or OnDisable on each change.
        internal void Wake()
        {
            // Unlike Unity, the behaviour's enabled flag is not checked, so a disabled behaviour
            // still gets OnEnable.
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            {
                bool on = behaviour.gameObject.activeInHierarchy;
                if (on && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    behaviour.Send("Awake");
                }
                if (on != behaviour.live)
                {
                    behaviour.live = on;
                    behaviour.Send(on ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { active = active };
            copy.transform.parent = parent;
            copy.transform.local = transform.local;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1))
                copy.components.Add(component.CopyTo(copy));
            foreach (Transform child in transform.children)
                child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CopyTo(GameObject owner)
        {
            // The copy is shallow, so its fields still point at the original's objects; Unity's
            // Instantiate redirects references inside the copied hierarchy to the copies.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            if (copy is MonoBehaviour behaviour)
                behaviour.awoken = behaviour.live = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        internal Vector3 local;
        Transform parentTransform;
        public Vector3 localScale = Vector3.one;

        // Keeps the world position.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
                gameObject.Wake();
            }
        }

        public Transform root => parent ? parent.root : this;

        public Vector3 position
        {
            // Translation only: parent rotation and scale are ignored here, unlike Unity.
            get => parent ? parent.position + local : local;
            set => local = parent ? value - parent.position : value;
        }

        /// <summary>
        /// Only direct children with the exact name; Unity's Find also accepts slash-separated
        /// paths.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
        public Vector3 TransformPoint(Vector3 point) => position + point;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live;

        public MonoBehaviour(IntPtr pointer) { }

        // Calls the named method, if any, with null arguments.
        internal void Send(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, new object[method.GetParameters().Length]);
        }
    }

    public enum StereoTargetEyeMask { None, Both }

    public class Camera : Behaviour
    {
        public float depth;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        // The rigidbody on this object or on its nearest ancestor.
        public Rigidbody attachedRigidbody => Above(transform);

        static Rigidbody Above(Transform t) => !t ? null : t.GetComponent<Rigidbody>() ?? Above(t.parent);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }
}
