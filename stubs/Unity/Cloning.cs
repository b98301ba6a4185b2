// Stand-in for the Unity engine's Object.Instantiate, for local runs and tests: clones a whole
// GameObject hierarchy as the engine does for prefabs, remapping references that point inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Clones original. For a GameObject (or a component, which clones its GameObject) the
        /// clone holds copies of every child and component, named "&lt;name&gt;(Clone)" at its root,
        /// with the same active states; Awake and OnEnable of the clone run after it is built.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return (T)(Object)HierarchyCloner.Clone(go).root;
            if (original is Component component)
                return (T)HierarchyCloner.Clone(component.owner).map[component];
            Object copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
    }

    internal static class HierarchyCloner
    {
        internal sealed class Result
        {
            public GameObject root;
            public Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        }

        internal static Result Clone(GameObject original)
        {
            Result result = new Result();
            List<(Component source, Component copy)> pairs = new List<(Component, Component)>();
            result.root = CloneNode(original, null, result.map, pairs);
            result.root.name = original.name + "(Clone)";

            foreach ((Component source, Component copy) in pairs)
                CopyFields(source, copy, result.map);

            foreach (GameObject go in result.root.SelfAndDescendants().ToList())
            {
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                    behaviour.RefreshLifecycle();
            }
            return result;
        }

        private static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name, source.transform_component is RectTransform);
            copy.tag = source.tag;
            copy.active_self = source.active_self;
            copy.transform_component.CopyLocalValuesFrom(source.transform_component);
            map[source] = copy;
            map[source.transform_component] = copy.transform_component;
            if (parent != null)
            {
                copy.transform_component.parent_transform = parent;
                parent.children.Add(copy.transform_component);
            }

            // New instances run their field initializers; the fields are copied once every
            // object of the clone exists, so references can be remapped.
            foreach (Component component in source.components.ToArray())
            {
                if (component is Transform || component.is_destroyed) continue;
                Component component_copy = (Component)Activator.CreateInstance(component.GetType(), true);
                if (component is Behaviour behaviour)
                    ((Behaviour)component_copy).enabled_flag = behaviour.enabled_flag;
                copy.Attach(component_copy);
                map[component] = component_copy;
                pairs.Add((component, component_copy));
            }

            foreach (Transform child in source.transform_component.children.ToArray())
                CloneNode(child.owner, copy.transform_component, map, pairs);
            return copy;
        }

        // Scripts: public fields and [SerializeField] fields, as the engine serializes them.
        // The stand-in's own components: all their state.
        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    bool copied = t.Assembly == engine
                        || (field.IsPublic && !field.IsInitOnly)
                        || field.IsDefined(typeof(SerializeField), true);
                    if (copied)
                        field.SetValue(copy, Remap(field.GetValue(source), map));
                }
            }
        }

        // References into the cloned hierarchy point to their copies; lists and arrays are new
        // containers; events start without runtime listeners; other values are shared as they are.
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case Array array:
                    Array array_copy = (Array)array.Clone();
                    for (int i = 0; i < array_copy.Length; i++)
                    {
                        if (array_copy.GetValue(i) is Object element)
                            array_copy.SetValue(Remap(element, map), i);
                    }
                    return array_copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList list_copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        list_copy.Add(item is Object ? Remap(item, map) : item);
                    return list_copy;
                case Events.UnityEventBase unity_event:
                    return Activator.CreateInstance(unity_event.GetType());
                default:
                    return value;
            }
        }
    }
}
