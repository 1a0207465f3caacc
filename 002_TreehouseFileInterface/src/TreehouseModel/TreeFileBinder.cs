using System;
using System.Linq;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    /// <summary>
    /// Binds only the types that a saved tree holds: this library's own types, primitives, strings,
    /// decimals, dates and GUIDs, arrays of them, and the generic lists, dictionaries, sets, pairs and
    /// equality comparers made of them. Any other type aborts reading the file.
    /// </summary>
    public class TreeFileBinder : SerializationBinder
    {
        private static readonly string[] collectionTypes = { "List`1", "Dictionary`2", "HashSet`1", "KeyValuePair`2" };

        public override Type BindToType(string assemblyName, string typeName)
        {
            return Allowed(Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)), typeName);
        }

        internal static Type Allowed(Type type, string typeName)
        {
            if (type == null || !IsTreeType(type))
                throw new SerializationException("Unexpected type in tree file: " + typeName);
            return type;
        }

        private static bool IsTreeType(Type type)
        {
            if (type.IsArray)
                return IsTreeType(type.GetElementType());
            if (type.IsGenericType && !type.GetGenericArguments().All(IsTreeType))
                return false;
            return type.Assembly == typeof(TreeFileBinder).Assembly
                || type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)
                || (type.Namespace == "System.Collections.Generic" && (collectionTypes.Contains(type.Name) || type.Name.EndsWith("EqualityComparer`1")));
        }
    }
}
