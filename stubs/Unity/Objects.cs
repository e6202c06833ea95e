// Stand-in for the Unity engine's object model: objects, game objects, components and the
// transform hierarchy. Without a scene, a lookup that finds nothing creates what it looked for
// (an object with that tag, a child with that name, a component of that type), and an empty
// prefab instantiates as a new blank object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }

        public static T Instantiate<T>(T original) where T : Object
        {
            // A null or destroyed original gives a new blank object named "" here, where Unity
            // throws. A GameObject original gives a blank object whose name ends in "(Clone)",
            // without the components or children that Unity would copy.
            if (IsNull(original) || original is GameObject)
                return new GameObject(IsNull(original) ? "" : original.name + "(Clone)") as T;
            throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        }

        public static void print(object message) => Debug.Log(message);
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "")
        {
            this.name = name;
            // Every object here gets a RectTransform, while Unity gives a new GameObject a plain
            // Transform.
            transform = new RectTransform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        /// <summary>The components already attached, for the host to read without creating any.</summary>
        public IEnumerable<Component> Components => components;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag. Unity also runs the OnEnable or OnDisable callbacks of the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.FirstOrDefault(o => !o.destroyed && o.tag == tag) ?? new GameObject(tag) { tag = tag };

        public T GetComponent<T>() where T : class => GetComponent(typeof(T)) as T;
        public Component GetComponent(Type type) =>
            components.FirstOrDefault(c => type.IsInstanceOfType(c)) ?? AddComponent(type);

        public Component GetComponent(string type)
        {
            var found = components.FirstOrDefault(c => c.GetType().Name == type);
            if (found != null) return found;
            var t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(x => x.Name == type && typeof(Component).IsAssignableFrom(x));
            return AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(routine);
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
    }

    public class AsyncOperation
    {
        public virtual bool isDone { get; internal set; }
    }

    /// <summary>Position is translation only: a child's world position is its parent's plus its local one.</summary>
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Vector3 local = Vector3.zero;
        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 localPosition { get => local; set => local = value; }
        public Vector3 position
        {
            get => parent == null ? local : parent.position + local;
            set => local = parent == null ? value : value - parent.position;
        }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null, true); }
        public void Translate(Vector3 translation) => position = position + translation;

        /// <summary>Finds a child by name or slash path, creating whatever is not there yet.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => !c.gameObject.destroyed && c.name == part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }
}
