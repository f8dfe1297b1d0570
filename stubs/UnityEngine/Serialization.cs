// Stand-in for Unity's serialization (Object.Instantiate's field copy and JsonUtility), by reflection over serialized fields.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Type[] EngineBases =
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object), typeof(ValueType) };

        // Public or [SerializeField] instance fields, not [NonSerialized] or readonly, base classes first.
        public static FieldInfo[] Of(Type type)
        {
            if (!Cache.TryGetValue(type, out var fields))
            {
                var levels = new List<FieldInfo[]>();
                for (var t = type; t != null && !EngineBases.Contains(t); t = t.BaseType)
                {
                    levels.Insert(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly &&
                                    Serializable(f.FieldType))
                        .ToArray());
                }

                fields = levels.SelectMany(l => l).ToArray();
                Cache[type] = fields;
            }

            return fields;
        }

        private static bool Serializable(Type type) =>
            !typeof(Delegate).IsAssignableFrom(type) && Nullable.GetUnderlyingType(type) == null && type != typeof(object) && !type.IsPointer;

        public static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        // [Serializable] plain classes and structs of the game and the stand-ins (not BCL collections).
        public static bool IsSerializableComposite(Type type) =>
            (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsPrimitive && !type.IsEnum && type != typeof(string) &&
            !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) &&
            (type.IsValueType || type.Assembly != typeof(object).Assembly) && !type.IsArray;

        public static object New(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }

    internal static class Cloner
    {
        private static readonly object Skip = new object();

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("Nothing to copy: the original is null");
            }

            parent = parent == null ? null : parent;
            if (original is ScriptableObject asset)
            {
                var copy = ScriptableObject.CreateInstance(asset.GetType());
                CopyFields(asset, copy, o => o, 0);
                copy.name = asset.name + "(Clone)";
                return copy;
            }

            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            Engine.EnsureContext();
            Engine.DeferDepth++;
            GameObject clone;
            var map = new Dictionary<Object, Object>();
            try
            {
                clone = CloneTree(sourceRoot, null, map);
                clone.name = sourceRoot.name + "(Clone)";
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component source && !(source is Transform))
                    {
                        CopyFields(source, pair.Value, o => o != null && map.TryGetValue(o, out var mapped) ? mapped : o, 0);
                    }
                }

                var t = clone.transform;
                if (parent != null)
                {
                    t.SetParent(parent, worldPositionStays && !position.HasValue);
                }

                if (position.HasValue)
                {
                    t.SetPositionAndRotation(position.Value, rotation ?? Quaternion.identity);
                }
            }
            finally
            {
                Engine.DeferDepth--;
            }

            Engine.FlushAwake();
            return original is GameObject ? clone : map[original];
        }

        // New objects and components (parameterless constructors, so field initializers run); Awake is deferred.
        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null)
            {
                go.transform._parent = parent;
                parent._children.Add(go.transform);
            }

            go.transform._localPosition = source.transform._localPosition;
            go.transform._localRotation = source.transform._localRotation;
            go.transform._localScale = source.transform._localScale;
            foreach (var component in source._components.ToArray())
            {
                if (component is Transform)
                {
                    continue;
                }

                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copy).enabled = behaviour.enabled;
                }

                go.Attach(copy);
                map[component] = copy;
                if (copy is MonoBehaviour mb)
                {
                    Engine.RequestAwake(mb);
                }
            }

            foreach (var child in source.transform._children.ToArray())
            {
                CloneTree(child.gameObject, go.transform, map);
            }

            return go;
        }

        internal static void CopyFields(object source, object target, Func<Object, Object> remap, int depth)
        {
            foreach (var field in SerializedFields.Of(source.GetType()))
            {
                var value = CopyValue(field.GetValue(source), remap, depth);
                if (!ReferenceEquals(value, Skip))
                {
                    field.SetValue(target, value);
                }
            }
        }

        // Object references are remapped, value types copied, arrays/List<T> and [Serializable] classes copied deeply;
        // anything else is Skip (the new instance keeps what its field initializer made).
        private static object CopyValue(object value, Func<Object, Object> remap, int depth)
        {
            var type = value?.GetType();
            switch (value)
            {
                case null:
                    return null;
                case string:
                    return value;
                case Object o:
                    return remap(o);
                case UnityEventBase unityEvent:
                    return unityEvent.CloneFor(remap);
                case IList list when type.IsArray && type.GetArrayRank() == 1 || SerializedFields.IsList(type):
                    var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = list.Cast<object>().Select(item => CopyValue(item, remap, depth + 1))
                        .Select(item => ReferenceEquals(item, Skip) ? (element.IsValueType ? Activator.CreateInstance(element) : null) : item).ToArray();
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Length);
                        Array.Copy(items, array, items.Length);
                        return array;
                    }

                    var copy = (IList)Activator.CreateInstance(type);
                    Array.ForEach(items, item => copy.Add(item));
                    return copy;
            }

            if (depth > 10 || !type.IsValueType && !SerializedFields.IsSerializableComposite(type))
            {
                return Skip;
            }

            if (type.IsPrimitive || type.IsEnum || !SerializedFields.IsSerializableComposite(type))
            {
                return value;
            }

            // Structs: a boxed copy with its serialized members redone; classes: a fresh instance.
            var composite = type.IsValueType ? RuntimeHelpers.GetObjectValue(value) : SerializedFields.New(type);
            CopyFields(value, composite, remap, depth + 1);
            return composite;
        }
    }

    // Public and [SerializeField] fields (not object references), enums read as names or numbers, through System.Text.Json.
    public static class JsonUtility
    {
        /// <summary>
        /// Enums are written as their names here, through JsonStringEnumConverter, while Unity's
        /// JsonUtility writes them as integer values.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() },
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseSerializedFields } },
        };

        private static void UseSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }

            info.Properties.Clear();
            info.CreateObject = () => SerializedFields.New(info.Type);
            foreach (var field in SerializedFields.Of(info.Type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(Options) { WriteIndented = prettyPrint });

        // Fields present in the JSON are replaced; the others keep their values.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json) || objectToOverwrite == null || !(JsonNode.Parse(json) is JsonObject node))
            {
                return;
            }

            foreach (var field in SerializedFields.Of(objectToOverwrite.GetType()))
            {
                if (node.TryGetPropertyValue(field.Name, out var value) && !typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(objectToOverwrite, value.Deserialize(field.FieldType, Options));
                }
            }
        }
    }
}
