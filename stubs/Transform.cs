// Stand-in for the engine's Transform and RectTransform: a hierarchy of local poses composed into world poses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        internal virtual void CopyPose(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var s = lossyScale;
            var p = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent != null) {
                newParent.children.Add(this);
            }
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (!gameObject.destroyed && gameObject.activeInHierarchy != wasActive) {
                if (wasActive) {
                    Engine.Deactivate(gameObject);
                }
                else {
                    Engine.ActivateTree(gameObject);
                }
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // A direct child by name.
        public Transform FindChild(string name)
        {
            // Compares the whole name with direct children only, so a name such as "a/b" finds
            // nothing here, while Unity's FindChild, like Find, follows such a path down the
            // hierarchy.
            return children.Find(c => c.name == name);
        }

        public int GetSiblingIndex()
        {
            // A transform with no parent always reads as index 0 here, while Unity gives its place
            // among the scene's root objects.
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // With no parent this does nothing here, while Unity moves a root object among the
            // scene's root objects.
            if (parentTransform != null) {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(index, this);
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal override void CopyPose(Transform other)
        {
            base.CopyPose(other);
            if (other is RectTransform rect) {
                sizeDelta = rect.sizeDelta;
            }
        }
    }
}
