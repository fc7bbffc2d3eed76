// Stand-in-only helper of the UnityEngine engine stand-in (not Unity API): finds and sends Unity's messages by reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> _parameterless = new ConcurrentDictionary<(Type, string), MethodInfo>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> _byName = new ConcurrentDictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo Find(Type type, string name) => _parameterless.GetOrAdd((type, name), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(key.Item2, Flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        });

        internal static bool Has(Object target, string name) => Find(target.GetType(), name) != null;

        internal static void Send(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method != null)
            {
                Invoke(target, method, null);
            }
        }

        internal static bool SendWithArgument(Object target, string name, object value)
        {
            MethodInfo[] methods = _byName.GetOrAdd((target.GetType(), name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
                {
                    MethodInfo[] found = Array.FindAll(t.GetMethods(Flags), m => m.Name == key.Item2 && m.GetParameters().Length <= 1);
                    if (found.Length > 0)
                    {
                        return found;
                    }
                }
                return Array.Empty<MethodInfo>();
            });
            MethodInfo method = Array.Find(methods, m => m.GetParameters().Length == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? Array.Find(methods, m => m.GetParameters().Length == 0)
                ?? (methods.Length > 0 ? methods[0] : null);
            if (method == null)
            {
                return false;
            }
            object[] arguments = null;
            if (method.GetParameters().Length == 1)
            {
                Type parameterType = method.GetParameters()[0].ParameterType;
                arguments = new[] { value ?? (parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null) };
                if (value != null && !parameterType.IsInstanceOfType(value))
                {
                    arguments[0] = Convert.ChangeType(value, parameterType);
                }
            }
            Invoke(target, method, arguments);
            return true;
        }

        private static void Invoke(Object target, MethodInfo method, object[] arguments)
        {
            try
            {
                object result = method.Invoke(target, arguments);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }
    }
}
