// The API declarations that 002 holds (compiled here as linked files) carry [TypeIdentifier], the
// mark of interop types embedded into their caller. This assembly is referenced, not embedded, so
// in its namespaces that name resolves to these inert attributes and the types stay plain public
// types that the callers can see.
using System;

namespace SolidWorks.Interop.sldworks
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace SolidWorks.Interop.swconst
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
