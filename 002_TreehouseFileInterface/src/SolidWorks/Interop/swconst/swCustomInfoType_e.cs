/*
 * Lists custom property value types as fixed numeric codes exchanged over COM, so the values, not
 * the declaration order, must stay as shown.
 */
namespace SolidWorks.Interop.swconst
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("0C9C7225-2AAC-41B3-8631-E3A1704AE71D"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swCustomInfoType_e")]
    public enum swCustomInfoType_e
    {
        swCustomInfoDate = 0x40,
        swCustomInfoDouble = 5,
        swCustomInfoNumber = 3,
        swCustomInfoText = 30,
        swCustomInfoUnknown = 0,
        swCustomInfoYesOrNo = 11
    }
}
