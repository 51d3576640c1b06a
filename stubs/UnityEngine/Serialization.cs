// Plain stand-ins for Unity's UnityEngine.Serialization and UnityEngine.Assertions namespaces.
using System;

namespace UnityEngine.Serialization
{
    /// <summary>Names a field's former name in saved data; the stand-in's saved data never used the old names.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Nothing in the scripts asserts yet; the scripts only import the namespace.</summary>
    public static class Assert
    {
    }
}
