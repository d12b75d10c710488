// Stand-in for the engine's Transform: a parent/child tree with local position, rotation and
// scale, composed through the parents into world values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// The local values are public fields here, not properties as in Unity, so assigning one
        /// runs no code and a single component such as localPosition.x can be set in place.
        /// </summary>
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == parentTransform) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            gameObject.ChangeActivation(() =>
            {
                DetachFromParent();
                parentTransform = newParent;
                if (newParent != null) newParent.children.Add(this);
            });
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
        }

        internal void DetachFromParent()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = null;
        }

        static float Divide(float a, float b) { return b == 0f ? a : a / b; }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }
        public Transform FindChild(string path) { return Find(path); }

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
        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
        }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }
        public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(eulerAngles);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, worldUp);
        }
    }
}
