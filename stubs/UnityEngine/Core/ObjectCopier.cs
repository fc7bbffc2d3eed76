// Stand-in-only helper of the UnityEngine engine stand-in (not Unity API): Instantiate's deep copy, fields copied as Unity serializes them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly Type[] CoreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform) };
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> _fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> _hasReferences = new ConcurrentDictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                (copy as ScriptableObject)?.Awaken();
                return copy;
            }
            GameObject root = CreateTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParentRaw(parent);
            }
            if (root.activeInHierarchy)
            {
                EngineLoop.Activate(root);
            }
            return map[original];
        }

        private static GameObject CreateTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name)
            {
                tag = source.tag,
                layer = source.layer,
                hideFlags = source.hideFlags,
            };
            copy._activeSelf = source._activeSelf;
            map[source] = copy;
            Transform sourceTransform = source.transform;
            Transform transform = sourceTransform.GetType() == typeof(Transform) ? copy.transform : copy.transform.ReplaceWith(sourceTransform.GetType());
            transform.localPosition = sourceTransform.localPosition;
            transform.localRotation = sourceTransform.localRotation;
            transform.localScale = sourceTransform.localScale;
            transform.SetParentRaw(parent);
            map[sourceTransform] = transform;
            for (int i = 1; i < source._components.Count; i++)
            {
                Component original = source._components[i];
                if (original._destroyed)
                {
                    continue;
                }
                var component = (Component)Activator.CreateInstance(original.GetType(), true);
                component._gameObject = copy;
                if (original is Behaviour behaviour)
                {
                    ((Behaviour)component).SetEnabledRaw(behaviour.enabled);
                }
                copy._components.Add(component);
                EngineLoop.Register(component);
                map[original] = component;
            }
            foreach (Transform child in sourceTransform._children)
            {
                CreateTree(child.gameObject, transform, map);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo field in GetFields(source.GetType()))
            {
                bool engine = field.DeclaringType.Assembly == EngineAssembly;
                if (TryCopy(field.GetValue(source), field.FieldType, engine, map, depth, out object value))
                {
                    field.SetValue(target, value);
                }
            }
        }

        private static FieldInfo[] GetFields(Type type) => _fields.GetOrAdd(type, t =>
        {
            var result = new List<FieldInfo>();
            for (; t != null && Array.IndexOf(CoreTypes, t) < 0 && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Flags))
                {
                    bool engine = t.Assembly == EngineAssembly;
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (engine || (serialized && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)))
                    {
                        result.Add(field);
                    }
                }
            }
            return result.ToArray();
        });

        private static bool TryCopy(object value, Type type, bool engine, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            if (!engine && !IsSerializable(type))
            {
                return false;
            }
            if (value is Delegate action)
            {
                if (action.Target is Object target && map.TryGetValue(target, out Object mappedTarget) && action.GetInvocationList().Length == 1)
                {
                    copy = Delegate.CreateDelegate(action.GetType(), mappedTarget, action.Method);
                }
                return true;
            }
            // A null field of a plain [Serializable] class stays null in the copy. Unity's
            // serializer has no null for such classes and gives the clone a new default instance
            // instead.
            if (value == null || value is string || type.IsPrimitive || type.IsEnum || (value.GetType().IsValueType && !HasReferences(value.GetType())))
            {
                return true;
            }
            if (value is Object obj)
            {
                copy = map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                return true;
            }
            if (depth >= MaxDepth)
            {
                return false;
            }
            Type valueType = value.GetType();
            if (value is Array array && valueType.GetArrayRank() == 1)
            {
                Type element = valueType.GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopy(array.GetValue(i), element, engine, map, depth + 1, out object item);
                    result.SetValue(item, i);
                }
                copy = result;
                return true;
            }
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = valueType.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(valueType);
                foreach (object entry in (IList)value)
                {
                    TryCopy(entry, element, engine, map, depth + 1, out object item);
                    result.Add(item);
                }
                copy = result;
                return true;
            }
            bool deep = valueType.Assembly == EngineAssembly || valueType.IsDefined(typeof(SerializableAttribute), false);
            if (!deep)
            {
                return engine || valueType.IsValueType;
            }
            // The copy is built as the value's runtime type. Unity serializes a plain
            // [Serializable] field by its declared type, so a derived instance held in a
            // base-typed field comes back as the base type.
            copy = valueType.IsValueType || valueType.GetConstructor(Flags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(valueType)
                : Activator.CreateInstance(valueType, true);
            CopyFields(value, copy, map, depth + 1);
            return true;
        }

        private static bool HasReferences(Type type) => _hasReferences.GetOrAdd(type, t =>
            Array.Exists(t.GetFields(Flags), f => !f.FieldType.IsValueType || (f.FieldType != t && HasReferences(f.FieldType))));

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            return IsSerializableElement(type);
        }

        private static bool IsSerializableElement(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
            || (type.Assembly == EngineAssembly && !typeof(Delegate).IsAssignableFrom(type))
            || (!type.IsAbstract && !type.IsInterface && type.IsDefined(typeof(SerializableAttribute), false)
                && !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)));
    }
}
