/*
 * Declares a COM interface for a document's custom properties, used to list, delete and add named
 * properties. Each call is sent to the COM object by its DispId, not run in managed code.
 */
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("F1938D94-0D1F-4E88-9874-164B1E6568F1"), TypeIdentifier]
    public interface ICustomPropertyManager
    {
        /// <summary>
        /// The names come back as a VARIANT marshalled into object, so callers cast it themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetNames();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        int Delete([In, MarshalAs(UnmanagedType.BStr)] string FieldName);
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        int Add2([In, MarshalAs(UnmanagedType.BStr)] string FieldName, [In] int FieldType, [In, MarshalAs(UnmanagedType.BStr)] string FieldValue);
    }
}
