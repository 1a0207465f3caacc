// Stand-in for the interop mark [TypeIdentifier]: the vault API's declarations in 001's epdm.cs
// (compiled here as a linked file) carry it, the mark of interop types embedded into their caller.
// This assembly is referenced, not embedded, so in its namespace that name resolves to this inert
// attribute and the types stay plain public types that the callers can see.
using System;

namespace EPDM.Interop.epdm
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
