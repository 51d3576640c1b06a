// Plain stand-in for Unity's Resources: the assets are files in the Resources folder that ships beside the program
// (src/Resources in the repository). A TextAsset is a .txt, .json or .bytes file; an asset of any other type is a
// "<path>.json" file whose fields fill a new instance by the engine's serialization rules, a field that holds an asset
// taking that asset's path. Without a file, art is a blank placeholder named by its path and anything else is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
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

        private static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out Object cached) && cached)
                return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string extension in new[] { ".txt", ".json", ".bytes" })
                    if (File.Exists(file + extension))
                        return cache[(path, type)] = new TextAsset(File.ReadAllText(file + extension)) { name = name };
            Object asset = type == typeof(Object) || !File.Exists(file + ".json") ? null : Create(type);
            if (asset == null && Array.IndexOf(artTypes, type) < 0)
                return null;
            if (asset == null)
                asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            cache[(path, type)] = asset;
            if (File.Exists(file + ".json"))
                JsonConvert.PopulateObject(File.ReadAllText(file + ".json"), asset, settings);
            Cloner.FillNulls(asset);
            (asset as ScriptableObject)?.SendLoaded();
            return asset;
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
