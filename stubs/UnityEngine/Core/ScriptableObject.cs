// Stand-in for Unity's ScriptableObject (UnityEngine engine stand-in): a data asset; Awake/OnEnable on creation, OnDisable/OnDestroy on destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> _live = new List<ScriptableObject>();
        internal bool _enabledState;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Awaken();
            return instance;
        }

        internal void Awaken()
        {
            _live.Add(this);
            Messages.Send(this, "Awake");
            _enabledState = true;
            Messages.Send(this, "OnEnable");
        }

        internal void DestroyNow()
        {
            if (_enabledState)
            {
                _enabledState = false;
                Messages.Send(this, "OnDisable");
            }
            Messages.Send(this, "OnDestroy");
            _destroyed = true;
            _live.Remove(this);
        }
    }
}
