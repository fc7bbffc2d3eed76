using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Host
{
    /// <summary>
    /// Each start of the Unity player has a fresh domain: the static fields of the game (and of its device stand-ins)
    /// hold their initial values. A second start in the same process gets them back: the values after the type
    /// initializers, recorded at the first start; the collections they held emptied.
    /// </summary>
    internal static class Statics
    {
        private const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static List<(FieldInfo Field, object Value, bool Empty)> _initial;

        public static void Reset(params Assembly[] assemblies)
        {
            if (_initial == null)
            {
                _initial = new List<(FieldInfo, object, bool)>();
                foreach (var assembly in assemblies)
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        if (type.IsGenericTypeDefinition)
                        {
                            continue;
                        }
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                        foreach (var field in type.GetFields(Flags))
                        {
                            if (!field.IsLiteral)
                            {
                                var value = field.GetValue(null);
                                _initial.Add((field, value, !(value is Array) && value?.GetType().GetProperty("Count")?.GetValue(value) is 0));
                            }
                        }
                    }
                }
                return;
            }
            foreach (var (field, value, empty) in _initial)
            {
                if (!field.IsInitOnly)
                {
                    field.SetValue(null, value);
                }
                if (empty)
                {
                    value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(value, null);
                }
            }
        }
    }
}
