/*
 * Declares a COM interface to a model document, with every member sent to the COM object by its
 * DispId. Its calls read the document's path and type, show or delete configurations and read
 * custom property names, types and values. It can also save the document and reach its extension
 * and configuration manager objects. Several results are VARIANTs marshalled to object, which
 * callers cast themselves.
 */
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("B90793FB-EF3D-4B80-A5C4-99959CDB6CEB"), TypeIdentifier]
    public interface IModelDoc2
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10048)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPathName();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10049)]
        int GetType();
        [DispId(0x100e1)]
        bool Visible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x100e1)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x100e1)] [param: In] set; }
        [DispId(0x10132), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Configuration IGetActiveConfiguration();
        /// <summary>
        /// Exposed as an indexer under the COM name SummaryInfo, so C# callers write doc[fieldId]
        /// both to read and to assign, and each access is a separate COM property call on the same
        /// DispId.
        /// </summary>
        [IndexerName("SummaryInfo"), DispId(0x10189)]
        string this[[In] int FieldId] { [DispId(0x10189), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10189)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1018b)]
        int GetCustomInfoCount();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1018d)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCustomInfoNames();
        /// <summary>
        /// Like GetCustomInfoNames, this returns a VARIANT in an object that the caller must cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x101b4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetConfigurationNames();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x101c9)]
        int GetCustomInfoType3([In, MarshalAs(UnmanagedType.BStr)] string Configuration, [In, MarshalAs(UnmanagedType.BStr)] string FieldName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10201)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Configuration IGetConfigurationByName([In, MarshalAs(UnmanagedType.BStr)] string Name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10224)]
        bool ShowConfiguration2([In, MarshalAs(UnmanagedType.BStr)] string ConfigurationName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10226)]
        bool DeleteConfiguration2([In, MarshalAs(UnmanagedType.BStr)] string ConfigurationName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x102f3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomInfoValue([In, MarshalAs(UnmanagedType.BStr)] string Configuration, [In, MarshalAs(UnmanagedType.BStr)] string FieldName);
        /// <summary>
        /// Errors and Warnings are in/out: the caller passes initialised variables and reads back
        /// whatever the call writes into them, while the bool gives the overall result.
        /// </summary>
        [DispId(0x102f9), MethodImpl(MethodImplOptions.InternalCall)]
        bool Save3([In] int Options, [In, Out] ref int Errors, [In, Out] ref int Warnings);
        /// <summary>
        /// Read-only, and each get is its own COM call rather than a cached field.
        /// </summary>
        [DispId(0x10302)]
        ModelDocExtension Extension { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10302)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x10303)]
        ConfigurationManager ConfigurationManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10303)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
