// Plain stand-in for Unity's Resources: the assets are files in the Resources folder that ships beside the program
// (src/Resources in the repository). A TextAsset is a .txt, .json or .bytes file; an asset of any other type is a
// "<path>.json" file whose fields fill a new instance by the engine's serialization rules, a field that holds an asset
// taking that asset's path. Without a file, art is a blank placeholder named by its path and anything else is null.
// An asset whose class is a subclass of the type asked for names its class, as a Unity asset names its script: a
// "script" key holding the class's name, e.g. { "script": "KnightSpeedPassive", ... } for a KnightPassive field.
// Prefabs are not files: a scene or a test builds the object and puts it at its path with Add, as a build puts a prefab
// in a Resources folder. The object leaves the scene (and its parent) and is active, as a prefab asset is: its scripts
// hear nothing and scene loads leave it (build it inactive so that they never wake). Load answers with it, or, asked for
// a component type, with its component of that type. FrameRunner.Reset takes away what was added; the asset files
// loaded stay loaded for the process, as the engine keeps them, with what the scripts set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; private set; }

        internal TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();
        private static readonly Type[] artTypes = { typeof(Sprite), typeof(AudioClip), typeof(Material), typeof(Texture), typeof(AnimationClip) };
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            Converters = { new AssetPathConverter() }
        };

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>Puts a prefab (or any asset) at a path, as a build puts it in a Resources folder: a GameObject, or a
        /// component's object, leaves the scene (and its parent) with its children and is active, as a prefab asset is.</summary>
        public static void Add(string path, Object asset)
        {
            GameObject prefab = asset as GameObject ?? (asset as Component)?.gameObject;
            if (prefab != null)
            {
                FrameRunner.Unregister(prefab);
                prefab.transform.SetParent(null);
                prefab.SetActiveSilently(true);
            }
            added[path] = asset;
        }

        /// <summary>Called by FrameRunner.Reset: what was added is taken away.</summary>
        internal static void Reset()
        {
            added.Clear();
        }

        private static Object Load(string path, Type type)
        {
            if (added.TryGetValue(path, out Object prefab) && prefab)
            {
                GameObject holder = prefab as GameObject ?? (prefab as Component)?.gameObject;
                if (type.IsInstanceOfType(prefab))
                    return prefab;
                if (holder != null && type == typeof(GameObject))
                    return holder;
                if (holder != null && typeof(Component).IsAssignableFrom(type))
                    return holder.GetComponent(type);
            }
            if (cache.TryGetValue((path, type), out Object cached) && cached)
                return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string extension in new[] { ".txt", ".json", ".bytes" })
                    if (File.Exists(file + extension))
                        return cache[(path, type)] = new TextAsset(File.ReadAllText(file + extension)) { name = name };
            string json = File.Exists(file + ".json") ? File.ReadAllText(file + ".json") : null;
            Type script = json == null ? null : ScriptClass(json, type);
            Object asset = script == null || script == typeof(Object) ? null : Create(script);
            if (asset == null && Array.IndexOf(artTypes, type) < 0)
                return null;
            if (asset == null)
                asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            cache[(path, type)] = asset;
            if (json != null)
                JsonConvert.PopulateObject(json, asset, settings);
            Cloner.FillNulls(asset);
            (asset as ScriptableObject)?.SendLoaded();
            return asset;
        }

        /// <summary>The class that the asset file names with its "script" key, the type asked for or a subclass of it
        /// (null when no such class is loaded, as a missing script); the type asked for when it names none.</summary>
        private static Type ScriptClass(string json, Type type)
        {
            string script = (string)JObject.Parse(json)["script"];
            if (script == null)
                return type;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly == type.Assembly || assembly.GetReferencedAssemblies().Any(a => a.FullName == type.Assembly.FullName))
                    foreach (Type t in assembly.GetTypes())
                        if (t.Name == script && type.IsAssignableFrom(t))
                            return t;
            return null;
        }

        /// <summary>A new asset of the type: a component on a holder object outside the scene (a prefab), or a plain instance.</summary>
        private static Object Create(Type type)
        {
            if (type.IsAbstract || type == typeof(GameObject))
                return null;
            if (!typeof(Component).IsAssignableFrom(type))
                return (Object)Activator.CreateInstance(type, true);
            var holder = new GameObject("", false);
            holder.SetActiveSilently(false);
            Component component = holder.AddComponent(type);
            holder.SetActiveSilently(true);
            return component;
        }

        /// <summary>Reads and writes the fields that the engine serializes (see Cloner.SerializedFields).</summary>
        private sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Cloner.SerializedFields(objectType).GroupBy(f => f.Name).Select(g => (MemberInfo)g.First()).ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                bool hasDefault = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null;
                contract.DefaultCreator = () => hasDefault ? Activator.CreateInstance(objectType, true) : RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }
        }

        /// <summary>A field that holds an asset is written as the asset's path.</summary>
        private sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.String ? Load((string)reader.Value, objectType) : null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
