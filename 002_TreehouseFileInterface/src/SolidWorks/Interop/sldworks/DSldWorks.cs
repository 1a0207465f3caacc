/*
 * Declares the delegate type for the application's destroy-notify COM event: a handler that takes
 * no arguments and returns an int.
 */
namespace SolidWorks.Interop.sldworks
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_DestroyNotifyEventHandler")]
    public delegate int DSldWorksEvents_DestroyNotifyEventHandler();
}
