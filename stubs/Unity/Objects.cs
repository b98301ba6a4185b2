// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour) and its
// attributes, for local runs and tests. Objects live in one scene; Destroy takes effect at the end
// of the frame, after which the object compares equal to null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// GameObjects add themselves to SceneRegistry when built, components join through Attach,
    /// SetActive runs through ChangeHierarchy so that behaviours whose activity changed get
    /// RefreshLifecycle, and Destroy only queues work that ProcessDestroys later applies by setting
    /// is_destroyed.
    /// </summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public partial class Object
    {
        private string object_name = "";
        internal bool is_destroyed;

        public virtual string name
        {
            get { return object_name; }
            set { object_name = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.is_destroyed;
        }

        // A destroyed object equals null; two live objects are equal only when they are the same.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
            if (ReferenceEquals(b, null)) return a.is_destroyed;
            if (ReferenceEquals(a, null)) return b.is_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null) return is_destroyed;
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal void CheckAlive()
        {
            if (is_destroyed)
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        /// <summary>Marks the object for destruction at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            SceneRegistry.QueueDestroy(obj);
        }

        /// <summary>
        /// The body is empty here, unlike Unity, which moves the object into its own
        /// DontDestroyOnLoad scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // There is only one scene, so nothing is ever unloaded.
        }

        // Assets such as materials and textures are copied field by field.
        internal virtual Object CloneAsset()
        {
            return (Object)MemberwiseClone();
        }
    }

    /// <summary>
    /// Plane is the only member here; Unity's enum also has Sphere, Capsule, Cylinder, Cube and
    /// Quad.
    /// </summary>
    public enum PrimitiveType
    {
        Plane
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transform_component;
        internal bool active_self = true;
        private string tag_value = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rect_transform)
        {
            this.name = name;
            transform_component = rect_transform ? new RectTransform() : new Transform();
            Attach(transform_component);
            SceneRegistry.objects.Add(this);
        }

        public Transform transform
        {
            get { CheckAlive(); return transform_component; }
        }

        public string tag
        {
            get { return tag_value; }
            // Any string is accepted here and null becomes "Untagged", unlike Unity, which throws
            // for a tag not defined in the Tag Manager.
            set { tag_value = value ?? "Untagged"; }
        }

        public bool activeSelf
        {
            get { CheckAlive(); return active_self; }
        }

        public bool activeInHierarchy
        {
            get { CheckAlive(); return IsActiveInHierarchy; }
        }

        internal bool IsActiveInHierarchy
        {
            get
            {
                if (!active_self) return false;
                Transform parent = transform_component.parent_transform;
                return ReferenceEquals(parent, null) || parent.owner.IsActiveInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            CheckAlive();
            if (active_self == value) return;
            SceneRegistry.ChangeHierarchy(this, () => active_self = value);
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                SceneRegistry.behaviours.Add(behaviour);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            CheckAlive();
            if (type == typeof(Transform)) return transform_component;
            if (type == typeof(RectTransform))
            {
                if (!(transform_component is RectTransform))
                    ReplaceTransformWithRect();
                return transform_component;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent needs a concrete Component type, not " + type.FullName);

            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
                behaviour.RefreshLifecycle();
            return component;
        }

        // A UI object needs a RectTransform in place of its plain Transform; hierarchy and local
        // values carry over.
        private void ReplaceTransformWithRect()
        {
            Transform old = transform_component;
            RectTransform rect = new RectTransform();
            rect.owner = this;
            rect.local_position = old.local_position;
            rect.local_rotation = old.local_rotation;
            rect.local_scale = old.local_scale;
            rect.parent_transform = old.parent_transform;
            if (!ReferenceEquals(old.parent_transform, null))
            {
                List<Transform> siblings = old.parent_transform.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            foreach (Transform child in old.children)
            {
                child.parent_transform = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            old.is_destroyed = true;
            components[components.IndexOf(old)] = rect;
            transform_component = rect;
        }

        public Component GetComponent(Type type)
        {
            CheckAlive();
            foreach (Component component in components)
            {
                if (!component.is_destroyed && type.IsInstanceOfType(component))
                    return component;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            CheckAlive();
            return components.Where(c => !c.is_destroyed).OfType<T>().ToArray();
        }

        // This object and its descendants, depth first, parents before children.
        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform_component.children.ToArray())
            {
                foreach (GameObject descendant in child.owner.SelfAndDescendants())
                    yield return descendant;
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            CheckAlive();
            foreach (GameObject go in SelfAndDescendants())
            {
                if (!includeInactive && !go.IsActiveInHierarchy) continue;
                Component found = go.GetComponent(typeof(T));
                if (found != null) return (T)(object)found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            CheckAlive();
            List<T> found = new List<T>();
            foreach (GameObject go in SelfAndDescendants())
            {
                if (includeInactive || go.IsActiveInHierarchy)
                    found.AddRange(go.components.Where(c => !c.is_destroyed).OfType<T>());
            }
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            CheckAlive();
            for (Transform t = transform_component; !ReferenceEquals(t, null); t = t.parent_transform)
            {
                if (!includeInactive && !t.owner.IsActiveInHierarchy) continue;
                Component found = t.owner.GetComponent(typeof(T));
                if (found != null) return (T)(object)found;
            }
            return default(T);
        }

        /// <summary>Active objects with this tag.</summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return SceneRegistry.objects.Where(g => !g.is_destroyed && g.tag_value == tag && g.IsActiveInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Only a MeshRenderer with a fresh material is added here, whereas Unity's primitive
            // also gets a MeshFilter with the plane mesh and a MeshCollider.
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material { name = "Default-Material" };
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { CheckAlive(); return owner; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public override string name
        {
            get { return ReferenceEquals(owner, null) ? base.name : owner.name; }
            set { if (ReferenceEquals(owner, null)) base.name = value; else owner.name = value; }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return gameObject.GetComponentInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabled_flag = true;

        public bool enabled
        {
            get { return enabled_flag; }
            set
            {
                if (enabled_flag == value) return;
                enabled_flag = value;
                if (this is MonoBehaviour behaviour)
                    behaviour.RefreshLifecycle();
            }
        }
    }

    /// <summary>
    /// The scene: every live object and behaviour, the activation bookkeeping and the objects
    /// waiting to be destroyed at the end of the frame.
    /// </summary>
    internal static class SceneRegistry
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pending_destroy = new List<Object>();

        // Runs a change to activity or parenting and then the Awake/OnEnable calls of every
        // object below root whose activeInHierarchy changed.
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            List<GameObject> subtree = root.SelfAndDescendants().ToList();
            bool[] before = subtree.Select(g => g.IsActiveInHierarchy).ToArray();
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject go = subtree[i];
                if (go.is_destroyed || before[i] == go.IsActiveInHierarchy) continue;
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                    behaviour.RefreshLifecycle();
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pending_destroy.Contains(obj))
                pending_destroy.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            if (pending_destroy.Count == 0) return;
            Object[] batch = pending_destroy.ToArray();
            pending_destroy.Clear();
            foreach (Object obj in batch)
            {
                if (obj.is_destroyed) continue;
                if (obj is GameObject go)
                    DestroyGameObject(go);
                else if (obj is Component component)
                    DestroyComponent(component);
                else
                    obj.is_destroyed = true;
            }
            objects.RemoveAll(g => g.is_destroyed);
            behaviours.RemoveAll(b => b.is_destroyed);
        }

        private static void DestroyGameObject(GameObject go)
        {
            // No OnDisable or OnDestroy is called on the removed behaviours here, whereas Unity
            // calls both when it destroys an object.
            foreach (Transform child in go.transform_component.children.ToArray())
                DestroyGameObject(child.owner);
            foreach (Component component in go.components.ToArray())
            {
                if (!(component is Transform))
                    DestroyComponent(component);
            }
            Transform t = go.transform_component;
            if (!ReferenceEquals(t.parent_transform, null))
                t.parent_transform.children.Remove(t);
            t.parent_transform = null;
            t.is_destroyed = true;
            go.is_destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component.is_destroyed) return;
            component.is_destroyed = true;
            component.owner?.components.Remove(component);
        }

        // Forgets the whole scene at once, without callbacks (used when the host is reset).
        internal static void Clear()
        {
            foreach (GameObject go in objects)
            {
                go.is_destroyed = true;
                foreach (Component component in go.components)
                    component.is_destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            pending_destroy.Clear();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only the one-type constructor exists here; Unity's RequireComponent also has
        /// constructors taking two and three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
