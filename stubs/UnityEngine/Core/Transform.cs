// Stand-in for Unity's Transform (UnityEngine engine stand-in): a real hierarchy with local/world TRS, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        #region Local and world values

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// The parent's and own scales are multiplied per axis, ignoring rotation. Unity derives
        /// lossyScale from the world matrix, so the result differs under a rotated, non-uniformly
        /// scaled parent.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Scale(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => _localRotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set
            {
                Vector3 to = value.normalized;
                var axis = new Vector3(to.z, 0f, -to.x);
                float sin = axis.magnitude;
                rotation = sin < 1e-6f
                    ? (to.y >= 0f ? Quaternion.identity : Quaternion.AngleAxis(180f, Vector3.right))
                    : Quaternion.AngleAxis((float)(Math.Atan2(sin, to.y) * 180.0 / Math.PI), axis / sin);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = _localPosition + _localRotation * Scale(_localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(_localRotation) * (local - _localPosition);
            return new Vector3(Divide(unrotated.x, _localScale.x), Divide(unrotated.y, _localScale.y), Divide(unrotated.z, _localScale.z));
        }

        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        private static float Divide(float value, float scale) => scale == 0f ? 0f : value / scale;

        #endregion

        #region Hierarchy

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => _children.Count;

        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here. Unity throws a
        /// UnityException for it.
        /// </summary>
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // Unlike Unity, this stub does not check whether the new parent is this transform or
            // one of its descendants. Unity refuses such a parent, while here the hierarchy would
            // form a cycle.
            if (parent == _parent)
            {
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            gameObject.SceneIndex = gameObject.SceneIndex; // keeps the scene of its old root when it becomes a root
            GameObject.ParentChanged(gameObject, _parent is null, parent is null);
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive)
            {
                EngineLoop.Activate(gameObject);
            }
            else if (wasActive && !isActive)
            {
                EngineLoop.Deactivate(gameObject);
            }
        }

        internal void Detach()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        internal void SetParentRaw(Transform parent)
        {
            GameObject.ParentChanged(gameObject, _parent is null, parent is null);
            _parent = parent;
            parent?._children.Add(this);
        }

        internal Transform ReplaceWith(Type type)
        {
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement._localPosition = _localPosition;
            replacement._localRotation = _localRotation;
            replacement._localScale = _localScale;
            replacement._parent = _parent;
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(this)] = replacement;
            }
            foreach (Transform child in _children)
            {
                child._parent = replacement;
                replacement._children.Add(child);
            }
            replacement._awoken = _awoken;
            replacement._enabledState = _enabledState;
            gameObject.AttachTransform(replacement);
            _destroyed = true;
            return replacement;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                yield return _children[i];
            }
        }

        #endregion
    }
}
