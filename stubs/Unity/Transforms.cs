// Stand-in for the Unity engine's Transform and RectTransform hierarchy, for local runs and tests.
// World values are computed through the parent chain from local position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's place in the hierarchy as a local position, rotation and scale, plus a
    /// parent link and an ordered child list. World values come from walking up the parent chain:
    /// position and TransformPoint apply scale, then rotation, then offset at each level, and
    /// InverseTransformPoint undoes these steps from the root down. SetParent reads the world
    /// values first, then relinks parent and children inside the callback it passes to
    /// SceneRegistry.ChangeHierarchy, and rewrites the local values from the saved world values
    /// when they are to stay. RectTransform adds anchors, pivot and sizeDelta, and derives its rect
    /// and anchoredPosition from the parent's rect.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parent_transform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 local_position = Vector3.zero;
        internal Quaternion local_rotation = Quaternion.identity;
        internal Vector3 local_scale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get { return parent_transform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves this object under parent (null: to the scene root) as its last child. With
        /// worldPositionStays the world position, rotation and scale are kept; otherwise the local
        /// values are kept.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null) parent = null; // a destroyed parent counts as none
            if (ReferenceEquals(parent, parent_transform)) return;
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.parent_transform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make an object a child of itself or of its own descendant.");
                    return;
                }
            }

            Vector3 world_position = position;
            Quaternion world_rotation = rotation;
            Vector3 world_scale = lossyScale;
            SceneRegistry.ChangeHierarchy(owner, () =>
            {
                if (!ReferenceEquals(parent_transform, null))
                    parent_transform.children.Remove(this);
                parent_transform = parent;
                if (!ReferenceEquals(parent, null))
                    parent.children.Add(this);
                if (worldPositionStays)
                {
                    position = world_position;
                    rotation = world_rotation;
                    Vector3 parent_scale = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                    local_scale = Divide(world_scale, parent_scale);
                }
            });
        }

        /// <summary>Moves every child to the scene root, keeping its world position.</summary>
        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
                child.SetParent(null, true);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>Finds a child by name, or a descendant by a path of names "a/b/c".</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                current = current.children.FirstOrDefault(c => c.owner.name == part);
                if (ReferenceEquals(current, null)) return null;
            }
            return current;
        }

        private List<Transform> Siblings()
        {
            if (!ReferenceEquals(parent_transform, null)) return parent_transform.children;
            return SceneRegistry.objects.Where(g => !g.is_destroyed && ReferenceEquals(g.transform_component.parent_transform, null))
                .Select(g => g.transform_component).ToList();
        }

        public int GetSiblingIndex()
        {
            return Siblings().IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // An object without a parent keeps its place here, unlike Unity, where SetSiblingIndex
            // also reorders the root objects of the scene.
            if (ReferenceEquals(parent_transform, null)) return;
            List<Transform> siblings = parent_transform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        // Walks the live child list by index, as the engine does, so children may be moved or
        // destroyed while a loop runs over them.
        public IEnumerator GetEnumerator()
        {
            return new ChildEnumerator(this);
        }

        private sealed class ChildEnumerator : IEnumerator
        {
            private readonly Transform outer;
            private int index = -1;

            public ChildEnumerator(Transform outer) { this.outer = outer; }
            public object Current { get { return outer.GetChild(index); } }
            public bool MoveNext() { return ++index < outer.childCount; }
            public void Reset() { index = -1; }
        }

        public Vector3 localPosition
        {
            get { return local_position; }
            set { local_position = value; }
        }

        public Quaternion localRotation
        {
            get { return local_rotation; }
            set { local_rotation = value.normalized; }
        }

        public Vector3 localScale
        {
            get { return local_scale; }
            set { local_scale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return local_rotation.eulerAngles; }
            set { local_rotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parent_transform, null) ? local_position : parent_transform.TransformPoint(local_position); }
            set { local_position = ReferenceEquals(parent_transform, null) ? value : parent_transform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parent_transform, null) ? local_rotation : parent_transform.rotation * local_rotation; }
            set
            {
                local_rotation = ReferenceEquals(parent_transform, null)
                    ? value.normalized
                    : (Quaternion.Inverse(parent_transform.rotation) * value).normalized;
            }
        }

        /// <summary>World scale, ignoring the skew that rotated non-uniform parents would add.</summary>
        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parent_transform, null) ? local_scale : Vector3.Scale(parent_transform.lossyScale, local_scale); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 in_parent = local_position + local_rotation * Vector3.Scale(local_scale, point);
            return ReferenceEquals(parent_transform, null) ? in_parent : parent_transform.TransformPoint(in_parent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 in_parent = ReferenceEquals(parent_transform, null) ? point : parent_transform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(local_rotation) * (in_parent - local_position), local_scale);
        }

        /// <summary>Turns forward toward worldPosition, with up as close to worldUp as possible.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(direction, worldUp);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        internal virtual void CopyLocalValuesFrom(Transform source)
        {
            local_position = source.local_position;
            local_rotation = source.local_rotation;
            local_scale = source.local_scale;
        }
    }

    /// <summary>
    /// A Transform with a rectangle: the local position is the pivot's place in the parent, the
    /// rectangle's size is sizeDelta plus the stretch between the anchors in the parent's rect.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 anchor_min = new Vector2(0.5f, 0.5f);
        private Vector2 anchor_max = new Vector2(0.5f, 0.5f);
        private Vector2 pivot_value = new Vector2(0.5f, 0.5f);
        private Vector2 size_delta = new Vector2(100f, 100f);

        internal RectTransform() { }

        private Rect ParentRect
        {
            get { return parent_transform is RectTransform parent_rect ? parent_rect.rect : new Rect(0, 0, 0, 0); }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference
        {
            get
            {
                Rect parent_rect = ParentRect;
                Vector2 normalized = anchor_min + Vector2.Scale(anchor_max - anchor_min, pivot_value);
                return parent_rect.min + Vector2.Scale(parent_rect.size, normalized);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)local_position - AnchorReference; }
            set
            {
                Vector2 reference = AnchorReference;
                local_position = new Vector3(reference.x + value.x, reference.y + value.y, local_position.z);
            }
        }

        // Changing anchors or pivot keeps anchoredPosition, as the engine does.
        private void KeepingAnchoredPosition(Action change)
        {
            Vector2 anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }

        public Vector2 anchorMin
        {
            get { return anchor_min; }
            set { KeepingAnchoredPosition(() => anchor_min = value); }
        }

        public Vector2 anchorMax
        {
            get { return anchor_max; }
            set { KeepingAnchoredPosition(() => anchor_max = value); }
        }

        public Vector2 pivot
        {
            get { return pivot_value; }
            set { KeepingAnchoredPosition(() => pivot_value = value); }
        }

        public Vector2 sizeDelta
        {
            get { return size_delta; }
            set { size_delta = value; }
        }

        /// <summary>The rectangle in local space, with the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = size_delta + Vector2.Scale(ParentRect.size, anchor_max - anchor_min);
                return new Rect(-pivot_value.x * size.x, -pivot_value.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>The same corners as GetLocalCorners, transformed to world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyLocalValuesFrom(Transform source)
        {
            base.CopyLocalValuesFrom(source);
            if (source is RectTransform r)
            {
                anchor_min = r.anchor_min;
                anchor_max = r.anchor_max;
                pivot_value = r.pivot_value;
                size_delta = r.size_delta;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
