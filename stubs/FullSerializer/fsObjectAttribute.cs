// Stand-in for FullSerializer's fsObject attribute: marks a class as a serialized object (no serializer here).
using System;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class fsObjectAttribute : Attribute
    {
    }
}
