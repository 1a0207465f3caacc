/*
 * Defines the document kinds; Part, being the first member, is the enum's default zero value.
 */
using SolidWorks.Interop.swdocumentmgr;

namespace TreehouseModel
{
    public enum DocumentTypeEnum 
    {
        Part,
        Assembly,
        Drawing,
        Attachment,
        WeldmentCutList,
        Unknown
    }
}
