// Stand-in for Unity's GameObject (UnityEngine engine stand-in): components, activation and messages, no rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static int CurrentSceneIndex;
        private static readonly List<GameObject> _all = new List<GameObject>();
        private static readonly List<GameObject> _roots = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        private int _sceneIndex;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _sceneIndex = CurrentSceneIndex;
            _all.Add(this);
            _roots.Add(this);
            AttachTransform(new Transform());
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects => _all.FindAll(go => !go._destroyed);

        /// <summary>The objects without a parent, in the order they became roots.</summary>
        internal static List<GameObject> Roots => _roots.FindAll(go => !go._destroyed);

        internal static void Unregister(GameObject go)
        {
            _all.Remove(go);
            _roots.Remove(go);
        }

        internal static void ClearAll()
        {
            _all.Clear();
            _roots.Clear();
        }

        internal static void ParentChanged(GameObject go, bool wasRoot, bool isRoot)
        {
            if (wasRoot && !isRoot)
            {
                _roots.Remove(go);
            }
            else if (isRoot && !wasRoot)
            {
                _roots.Add(go);
            }
        }

        internal int SceneIndex
        {
            get => transform.parent == null ? _sceneIndex : transform.root.gameObject._sceneIndex;
            set => _sceneIndex = value;
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any value is accepted here, whereas Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            _activeSelf = value;
            if (parentActive)
            {
                if (value)
                {
                    EngineLoop.Activate(this);
                }
                else
                {
                    EngineLoop.Deactivate(this);
                }
            }
        }

        #region Components

        internal void AttachTransform(Transform transform)
        {
            transform._gameObject = this;
            if (_components.Count == 0)
            {
                _components.Add(transform);
            }
            else
            {
                _components[0] = transform;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(transform) ? transform : transform.ReplaceWith(componentType);
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            _components.Add(component);
            EngineLoop.Register(component);
            if (activeInHierarchy)
            {
                EngineLoop.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component) && !component._destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            CollectComponents(results);
        }

        private void CollectComponents<T>(List<T> results)
        {
            foreach (Component component in _components)
            {
                if (component is T match && !component._destroyed)
                {
                    results.Add(match);
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform._children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectComponents(results);
            foreach (Transform child in transform._children)
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        #endregion

        #region Messages

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component component in _components.ToArray())
            {
                if (component is MonoBehaviour && !component._destroyed)
                {
                    received |= Messages.SendWithArgument(component, methodName, value);
                }
            }
            if (!received)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!", this);
            }
        }

        #endregion
    }
}
