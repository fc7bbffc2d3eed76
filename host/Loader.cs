/*
 * Builds Unity scene objects, prefabs and ScriptableObject assets in code, then writes their
 * serialized fields by reflection, which is the work Unity's scene and asset loading does. Go,
 * Prefab and Asset create the objects. Set takes loose name and value pairs, and Convert turns
 * each value into the field's type. Fill and Default give null serialized fields the empty values
 * a loader would give them, recursing into nested serializable values. Two static fields are
 * shared: the prefab holder and a cached blank sprite. Reset forgets both, so the next call
 * creates them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// What Unity's loader does for a scene or an asset: creates the objects and sets their serialized fields.
    /// </summary>
    internal static class Loader
    {
        /// <summary>
        /// DeclaredOnly limits each lookup to one class, and Find walks BaseType itself. A plain
        /// GetField does not return private fields declared on a base class, so without this walk
        /// those fields could not be reached.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Created lazily by the first Prefab call and shared by every prefab after it. It is null
        /// again after Reset, so the next Prefab starts a new holder.
        /// </summary>
        private static Transform _prefabs;
        /// <summary>
        /// One 4x4 sprite shared by every renderer made through Sprite. Reset drops it, and
        /// BlankSprite then makes a new one.
        /// </summary>
        private static Sprite _blankSprite;

        #region Objects

        /// <summary>
        /// A GameObject under the parent; a root starts inactive, so that nothing wakes up before its fields are set.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // A root always starts inactive, whatever active says; active applies only to
            // children.
            if (parent == null)
            {
                go.SetActive(false);
            }
            else
            {
                // With worldPositionStays false the child keeps its local transform, so a
                // localPosition set afterwards is measured from the parent.
                go.transform.SetParent(parent, false);
                go.SetActive(active);
            }
            return go;
        }

        public static GameObject Go(string name, Transform parent, Vector3 localPosition, bool active = true)
        {
            var go = Go(name, parent, active);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>
        /// Adds the component and sets its fields: pairs of a field name and its value.
        /// </summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component => Set(go.AddComponent<T>(), fields);

        public static T Add<T>(string name, Transform parent, params object[] fields) where T : Component => Add<T>(Go(name, parent), fields);

        public static SpriteRenderer Sprite(string name, Transform parent, bool active = true)
        {
            // No field pairs are given, so Add only attaches the component; the placeholder sprite
            // is assigned directly.
            var renderer = Add<SpriteRenderer>(Go(name, parent, active));
            renderer.sprite = BlankSprite;
            return renderer;
        }

        /// <summary>
        /// A prefab: an asset that is no part of the scene; Instantiate gives an active copy.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            // The holder is made once and left inactive. Each prefab under it is then inactive in
            // the hierarchy while its own activeSelf stays true. DontDestroyOnLoad keeps the
            // holder through scene loads.
            if (_prefabs == null)
            {
                var holder = new GameObject("Prefabs");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
                _prefabs = holder.transform;
            }
            // The parent is given, so Go sets the prefab itself active; only the inactive holder
            // keeps it from running.
            return Go(name, _prefabs);
        }

        public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
        {
            // Fill runs first and Set second, so a value passed in fields replaces the default
            // Fill put there. Values passed this way are not filled themselves.
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            Fill(asset);
            return Set(asset, fields);
        }

        /// <summary>
        /// The null check uses Unity's overloaded comparison, so a sprite whose object was
        /// destroyed is created again. The sprite covers the whole 4x4 texture and has a centre
        /// pivot.
        /// </summary>
        public static Sprite BlankSprite => _blankSprite != null ? _blankSprite : _blankSprite = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

        /// <summary>
        /// The sample count is seconds times 44100, truncated: 0.5 seconds gives 22050 mono
        /// samples, not streamed.
        /// </summary>
        public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        public static void FillPrefabs()
        {
            if (_prefabs != null)
            {
                // Nothing is filled if no prefab has been made yet.
                FillTree(_prefabs.gameObject);
            }
        }

        public static void Reset()
        {
            // Only the references are cleared; the objects themselves are not destroyed here.
            _prefabs = null;
            _blankSprite = null;
        }

        #endregion

        #region Fields

        public static T Set<T>(T target, params object[] fields)
        {
            // fields alternates a name and its value. For example, Set(x, "_id", 1L, "_isBlank",
            // false) runs twice, for i = 0 and i = 2. With an odd count the last name has no
            // value, and reading fields[i + 1] throws.
            for (var i = 0; i < fields.Length; i += 2)
            {
                var name = (string)fields[i];
                // The lookup uses the runtime type rather than T, so fields of a derived class are
                // found. An unknown name throws MissingFieldException with the type name.
                var field = Find(target.GetType(), name) ?? throw new MissingFieldException(target.GetType().Name, name);
                // Convert adapts the value to the field, for example an int into a long field or
                // an object array into a typed array.
                field.SetValue(target, Convert(fields[i + 1], field.FieldType));
            }
            return target;
        }

        /// <summary>
        /// Returns null both when no such field exists and when the field holds null.
        /// </summary>
        public static object Get(object target, string name) => Find(target.GetType(), name)?.GetValue(target);

        /// <summary>
        /// An instance of a serializable (maybe private nested) type with its fields set.
        /// </summary>
        public static object New(Type type, params object[] fields)
        {
            // Passing true allows a private parameterless constructor.
            var value = Activator.CreateInstance(type, true);
            Fill(value);
            return Set(value, fields);
        }

        /// <summary>
        /// Returns null when the owner has no nested type of that name.
        /// </summary>
        public static Type Nested(Type owner, string name) => owner.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Gives the null serialized fields the values Unity's loader gives them: empty arrays, lists and strings,
        /// new curves, gradients and serializable class instances.
        /// </summary>
        public static void Fill(object target, int depth = 0)
        {
            // Depth 0 through 7 is filled, eight levels in all. A serializable type that contains
            // itself would otherwise create a fresh nested instance at every level without end.
            if (target == null || depth > 7)
            {
                return;
            }
            // The walk stops at MonoBehaviour, ScriptableObject or object, so fields declared by
            // Unity's own base classes are never touched.
            for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
            {
                // As soon as the walk reaches a type from UnityEngine's assembly, the whole fill
                // ends, including any further base types.
                if (type.Assembly == typeof(Object).Assembly)
                {
                    return;
                }
                foreach (var field in type.GetFields(Fields))
                {
                    // Unity's rule for serialized fields: public or marked SerializeField, not
                    // readonly, and not marked NonSerialized.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    var value = field.GetValue(target);
                    var fieldType = field.FieldType;
                    // Only null fields get a default; a value already present, from an initializer
                    // or from Set, is kept.
                    if (value == null)
                    {
                        value = Default(fieldType);
                        // Default has no value for some types, Unity objects among them. Those
                        // fields stay null.
                        if (value == null)
                        {
                            continue;
                        }
                        field.SetValue(target, value);
                    }
                    // Plain serializable classes and structs from outside Unity's assembly are
                    // filled recursively, one level deeper.
                    if (fieldType.IsDefined(typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(fieldType) && fieldType.Assembly != typeof(Object).Assembly && !fieldType.IsEnum && !fieldType.IsPrimitive)
                    {
                        Fill(value, depth + 1);
                        // For a struct, value is a boxed copy, so the filled copy must be written
                        // back or the fill is lost.
                        if (fieldType.IsValueType)
                        {
                            field.SetValue(target, value);
                        }
                    }
                    else if (value is IList list && !(value is byte[]))
                    {
                        // Items of list or array fields are filled the same way; byte arrays are
                        // skipped.
                        for (var i = 0; i < list.Count; i++)
                        {
                            var item = list[i];
                            if (item != null && !(item is Object) && item.GetType().IsDefined(typeof(SerializableAttribute)) && item.GetType().Assembly != typeof(Object).Assembly)
                            {
                                Fill(item, depth + 1);
                                // Writing the item back matters for struct items, which were
                                // filled as boxed copies.
                                list[i] = item;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills every component of the tree (inactive ones too).
        /// </summary>
        public static void FillTree(GameObject root)
        {
            // The true argument includes components on inactive objects, and the root's own
            // components are included too.
            foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Fill(behaviour);
            }
        }

        private static object Default(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            // Only List<T> gets a new empty instance; other generic collections stay null.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve();
            }
            if (type == typeof(Gradient))
            {
                return new Gradient();
            }
            // Classes only: a struct field is never null, so it never reaches Default. Delegate
            // types are excluded even when they are serializable.
            if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type, true);
            }
            return null;
        }

        /// <summary>
        /// Returns the most derived declaration of the name, or null once object has been passed.
        /// </summary>
        private static FieldInfo Find(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Fields);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Arrays and lists are given as object arrays of their items (any IEnumerable); numbers may be any numeric type.
        /// </summary>
        private static object Convert(object value, Type type)
        {
            // A null goes through as null, and a value already of the target type is returned
            // unchanged.
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            // Any IEnumerable becomes a typed array, element by element. For example, object[] {
            // a, b } for a Transform[] field gives a Transform[2], with each item converted
            // recursively.
            if (type.IsArray && value is IEnumerable items)
            {
                var list = new List<object>();
                foreach (var item in items)
                {
                    list.Add(item);
                }
                var array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (var i = 0; i < list.Count; i++)
                {
                    array.SetValue(Convert(list[i], type.GetElementType()), i);
                }
                return array;
            }
            // The same applies to List<T>, using T as the element type.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IEnumerable elements)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in elements)
                {
                    list.Add(Convert(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            // A GameObject given for a component-typed field becomes its component of that type,
            // or null if it has none.
            if (value is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            // Everything else goes through ChangeType: int 1 becomes 1L for a long field, and a
            // double becomes a float. A value that cannot convert throws.
            return System.Convert.ChangeType(value, type);
        }

        #endregion
    }
}
