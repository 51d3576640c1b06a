using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using FullSerializer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

// Writes the game's data ([fsObject] save classes and the rest) as JSON and reads it back, through Newtonsoft.Json.
// An object's saved members: its public fields and public auto-properties, and every member marked [fsProperty]
// or [SerializeField] whatever its access; [NonSerialized] fields are left out.
public static class DataSerializer
{
    /// <summary>
    /// Replace makes loading build new collections and objects instead of filling the ones a
    /// constructor or field initialiser made, so default list items are not doubled.
    /// </summary>
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ContractResolver = new SavedMembersResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    public static string Serialize<T>(object value, bool pretty)
    {
        return JsonConvert.SerializeObject(value, typeof(T), pretty ? Formatting.Indented : Formatting.None, settings);
    }

    public static T Deserialize<T>(string text)
    {
        return JsonConvert.DeserializeObject<T>(text, settings);
    }

    /// <summary>The compact JSON text as UTF-8 bytes.</summary>
    public static byte[] SerializeToBytes(object value)
    {
        // No declared type, so the value's runtime type decides its contract.
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.None, settings));
    }

    public static T DeserializeFromBytes<T>(byte[] bytes)
    {
        return Deserialize<T>(Encoding.UTF8.GetString(bytes));
    }

    private class SavedMembersResolver : DefaultContractResolver
    {
        /// <summary>
        /// DeclaredOnly, with the walk up the base types below, reaches private members of base
        /// classes, which a derived type's GetMembers never returns.
        /// </summary>
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            // Derived members come first. The walk stops before object.
            for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (MemberInfo member in type.GetMembers(InstanceMembers))
                {
                    if (IsSaved(member))
                    {
                        members.Add(member);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            var propertyInfo = member as PropertyInfo;
            // Readable and writable are forced so private fields marked [SerializeField] or
            // [fsProperty] are saved and loaded. Fields are always writable; properties only when
            // they have a setter of any access.
            property.Readable = true;
            property.Writable = propertyInfo == null || propertyInfo.SetMethod != null;
            return property;
        }

        private static bool IsSaved(MemberInfo member)
        {
            if (member.IsDefined(typeof(fsPropertyAttribute)) || member.IsDefined(typeof(SerializeField)))
            {
                // The attribute on anything other than a field or property is ignored.
                return member is FieldInfo || member is PropertyInfo;
            }

            var field = member as FieldInfo;
            if (field != null)
            {
                // Unmarked fields count only when public, not [NonSerialized] and not readonly.
                return field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly;
            }

            var property = member as PropertyInfo;
            // An unmarked property counts only as a public auto-property: no indexer, a
            // compiler-generated public getter and a public setter.
            return property != null && property.GetIndexParameters().Length == 0
                && property.GetMethod != null && property.GetMethod.IsPublic && property.GetMethod.IsDefined(typeof(CompilerGeneratedAttribute))
                && property.SetMethod != null && property.SetMethod.IsPublic;
        }
    }
}
