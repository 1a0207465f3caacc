/*
 * Declares a COM interface for drawing documents. It lists and switches sheets and inserts views
 * of a named model, and every call is dispatched to the COM object by DispId.
 */
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("83A33D33-27C5-11CE-BFD4-00400513BB57"), TypeIdentifier]
    public interface IDrawingDoc
    {
        /// <summary>
        /// Returned as an IDispatch object rather than a typed interface, so the caller must cast
        /// it to the sheet type it needs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(70)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCurrentSheet();
        /// <summary>
        /// The sheet names arrive as a VARIANT boxed in object and must be cast by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x7c)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetSheetNames();
        [DispId(0x7e), MethodImpl(MethodImplOptions.InternalCall)]
        bool ActivateSheet([In, MarshalAs(UnmanagedType.BStr)] string Name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(149)]
        bool Create3rdAngleViews2([In, MarshalAs(UnmanagedType.BStr)] string ModelName);
        [DispId(210), MethodImpl(MethodImplOptions.InternalCall)]
        bool InsertModelInPredefinedView([In, MarshalAs(UnmanagedType.BStr)] string ModelName);
    }
}
