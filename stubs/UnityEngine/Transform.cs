// Stand-in for the Unity engine: Transform hierarchy with exact local/world maths, and RectTransform's state.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp = Vector3.zero, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        internal void CopyFrom(Transform t) { lp = t.lp; lr = t.lr; ls = t.ls; }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(lp, lr, ls);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parentValue == null ? lp : parentValue.localToWorldMatrix.MultiplyPoint3x4(lp); }
            set { lp = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? lr : parentValue.rotation * lr; }
            set { lr = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Multiplies the scales axis by axis and ignores the parents' rotations, while Unity takes
        /// a rotated or skewed parent into account.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (parentValue == null) return ls;
                var p = parentValue.lossyScale;
                return new Vector3(p.x * ls.x, p.y * ls.y, p.z * ls.z);
            }
        }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            var world = localToWorldMatrix; var worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this);
            else if (gameObject.sceneData != null) gameObject.sceneData.roots.Remove(gameObject);
            parentValue = p;
            if (p != null) { p.children.Add(this); Engine.SetScene(gameObject, p.gameObject.sceneData); }
            else if (gameObject.sceneData != null) gameObject.sceneData.roots.Add(gameObject);
            if (worldPositionStays)
            {
                var parentInverse = p == null ? Matrix4x4.identity : p.worldToLocalMatrix;
                var local = parentInverse * world;
                lr = p == null ? worldRot : Quaternion.Inverse(p.rotation) * worldRot;
                lp = local.MultiplyPoint3x4(Vector3.zero);
                ls = new Vector3(AxisScale(local, 0, Vector3.right), AxisScale(local, 1, Vector3.up), AxisScale(local, 2, Vector3.forward));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(gameObject);
            else if (wasActive && !nowActive) Engine.Deactivate(gameObject);
        }
        float AxisScale(Matrix4x4 m, int axis, Vector3 unit)
        {
            Vector3 column = m.MultiplyVector(unit);
            float length = column.magnitude;
            return Vector3.Dot(column, lr * unit) < 0 ? -length : length;
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// A root gives 0 here, while Unity gives its place among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return parentValue != null ? parentValue.children.IndexOf(this) : 0; }
        public void SetSiblingIndex(int index)
        {
            // A root object is left where it is, while Unity reorders it among the scene's roots.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Taken as the local position's x and y, ignoring anchors, pivot and the parent's rect,
        /// from which Unity measures it.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        internal Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// A stored value of its own, while Unity derives it from the anchors, anchored position
        /// and size.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        internal void CopyRect(RectTransform r) { sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; offsetMin = r.offsetMin; }
        /// <summary>
        /// The size comes from sizeDelta alone; Unity adds the span of the anchors over the
        /// parent's rect.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }
}
