// The stand-in's Instantiate: a GameObject is cloned with its children and components, their serialized
// fields copied, and references that point inside the original made to point at the matching part of the clone.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.SendLoaded();
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            GameObject clone = CloneTree(source, map, made);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component from)
                    CopyFields(from, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.AttachClone(parent);
            if (worldSpace)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            foreach (GameObject go in made)
                FrameRunner.Register(go);
            FrameRunner.HierarchyActivityChanged(clone, false);
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<GameObject> made)
        {
            var clone = new GameObject(source.name, false);
            clone.tag = source.tag;
            clone.layer = source.layer;
            if (!source.activeSelf)
                clone.SetActiveSilently(false);
            map[source] = clone;
            made.Add(clone);
            foreach (Component component in source.components)
                map[component] = component is Transform && component.GetType() == clone.transform.GetType()
                    ? clone.transform
                    : clone.AddComponentInternal(component.GetType());
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map, made).transform.AttachClone(clone.transform);
            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
                field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        /// <summary>The fields that the engine serializes, of the type and its bases, the type's own first
        /// (Instantiate copies them; Resources fills them from an asset file).</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                    if (engineType ? !field.IsNotSerialized && !field.IsInitOnly : IsSerialized(field))
                        yield return field;
            }
        }

        /// <summary>Gives the script's serialized fields that are null what the engine's serializer gives them, at every
        /// depth (in the fields of serializable classes and structs, and in the elements of arrays and lists): an empty
        /// string, array or list, or a new instance of a serializable class (nested to a depth of 10). References to
        /// engine objects stay null; an object met twice (a cycle) is filled once.</summary>
        internal static void FillNulls(object target)
        {
            if (FillableFields(target.GetType()).Length > 0)
                FillNulls(target, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
        }

        private static void FillNulls(object target, HashSet<object> seen, int depth)
        {
            if (depth >= 10 || !seen.Add(target))
                return;
            foreach (FieldInfo field in FillableFields(target.GetType()))
            {
                object value = field.GetValue(target);
                object filled = Filled(value, field.FieldType, seen, depth + 1);
                if (filled != value || field.FieldType.IsValueType)
                    field.SetValue(target, filled);
            }
        }

        /// <summary>The value, made when null, with its own nulls filled (a struct is filled in its box).</summary>
        private static object Filled(object value, Type type, HashSet<object> seen, int depth)
        {
            if (value == null)
            {
                if (depth >= 10)
                    return null;
                value = type == typeof(string) ? ""
                    : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                    : !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                        ? Activator.CreateInstance(type, true) : null;
            }
            if (value == null || value is string)
                return value;
            Type elementType = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (elementType == null)
                FillNulls(value, seen, depth);
            else if (IsFillable(elementType) && seen.Add(value))
            {
                var list = (IList)value;
                for (int i = 0; i < list.Count; i++)
                    list[i] = Filled(list[i], elementType, seen, depth + 1);
            }
            return value;
        }

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fillableFields = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a script's type that can hold a null at some depth (kept per type).</summary>
        private static FieldInfo[] FillableFields(Type type)
        {
            return fillableFields.GetOrAdd(type, t => t.Assembly == typeof(Object).Assembly || t.IsPrimitive || t.IsEnum
                ? new FieldInfo[0]
                : SerializedFields(t).Where(f => IsFillable(f.FieldType)).ToArray());
        }

        /// <summary>A type whose values can be or hold a null to fill: a string, an array or list, a class other than
        /// an engine object, or a script's struct with such fields.</summary>
        private static bool IsFillable(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return false;
            return type.IsValueType ? FillableFields(type).Length > 0 : true;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsNotSerialized || field.IsInitOnly || field.IsLiteral)
                return false;
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                return false;
            return IsSerializable(field.FieldType);
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
                return false;
            return type.Assembly == typeof(Object).Assembly || type.IsSerializable && type.Assembly != typeof(object).Assembly;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is Delegate)
                return value;
            if (map.TryGetValue(value, out object mapped))
                return mapped;
            if (value is Object)
                return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value.GetType().IsValueType)
                return value;
            object clone = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(value.GetType(), true)
                : RuntimeHelpers.GetUninitializedObject(value.GetType());
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
