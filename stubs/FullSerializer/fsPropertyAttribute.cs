// Stand-in for FullSerializer's fsProperty attribute: marks a field or property as serialized (no serializer here).
using System;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class fsPropertyAttribute : Attribute
    {
    }
}
