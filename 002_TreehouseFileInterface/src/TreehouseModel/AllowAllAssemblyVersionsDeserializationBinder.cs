/*
 * Maps serialized assembly and type names onto the executing assembly so data written by another
 * build still deserializes. The first call records the stream's assembly version. Each lookup then
 * tries progressively looser name rewrites before handing the result to TreeFileBinder.Allowed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    public class AllowAllAssemblyVersionsDeserializationBinder : SerializationBinder
    {
        private string oldAssmblyVersion;

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (this.oldAssmblyVersion == null)
            {
                string versionPart = assemblyName.Split(new char[] { ',' })[1];
                this.oldAssmblyVersion = versionPart.Split(new char[] { '=' })[1];
            }
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string currentFullName = currentAssembly.FullName;
            string currentFileVersion = FileVersionInfo.GetVersionInfo(currentAssembly.Location).FileVersion;
            string currentName = currentFullName.Split(new char[] { ',' })[0];
            if (assemblyName.StartsWith(currentName))
            {
                assemblyName = currentFullName;
            }
            string oldReference = string.Format("Treehouse, Version={0}", this.oldAssmblyVersion);
            string newReference = string.Format("{0}, Version={1}", currentName, currentFileVersion);
            // Generic type names embed assembly-qualified arguments, so old references inside them
            // are rewritten as well.
            if (typeName.Contains(oldReference))
            {
                typeName = typeName.Replace(oldReference, newReference);
            }
            Type result = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            if (result == null)
            {
                // This looser fallback replaces every occurrence of the old version string, not
                // only those inside the reference.
                typeName = typeName.Replace("Treehouse,", currentName + ",").Replace(this.oldAssmblyVersion, currentFileVersion);
                result = Type.GetType(string.Format("{0}, {1}", typeName, currentFullName));
            }
            if (result == null)
            {
                result = Type.GetType(typeName);
            }
            return TreeFileBinder.Allowed(result, typeName);
        }
    }
}
