// Stand-in for Unity's UnityEngine.Object (UnityEngine engine stand-in): fake null, deferred Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;
        private readonly int _instanceId = _nextInstanceId++;
        private string _name = string.Empty;
        internal bool _destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value ?? string.Empty;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => (other is Object || other == null) && this == (Object)other;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        #region Lifetime

        public static void Destroy(Object obj) => EngineLoop.ScheduleDestroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.SceneIndex = -1;
            }
        }

        #endregion

        #region Instantiate

        /// <summary>
        /// Unlike Unity, this stub has no check for a null original. Unity throws an
        /// ArgumentException for a null original. Here ObjectCopier.Instantiate calls GetType on it
        /// and throws a NullReferenceException instead.
        /// </summary>
        public static Object Instantiate(Object original) => ObjectCopier.Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent) => ObjectCopier.Instantiate(original, parent);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object obj in EngineLoop.FindObjects(type, includeInactive))
            {
                return obj;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (Object obj in EngineLoop.FindObjects(typeof(T), includeInactive))
            {
                result.Add((T)obj);
            }
            return result.ToArray();
        }

        #endregion
    }
}
