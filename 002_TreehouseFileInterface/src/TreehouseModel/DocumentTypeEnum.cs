using SolidWorks.Interop.swdocumentmgr;

namespace TreehouseModel
{
    /// <summary>
    /// Kinds a CAD document is sorted into; Unknown covers anything unmatched.
    /// </summary>
    public enum DocumentTypeEnum 
    {
        Part,
        Assembly,
        Drawing,
        Attachment,
        WeldmentCutList,
        Unknown,
        InputDrawing = Drawing, LiveXref = Attachment,
        // The four kinds that the tree editor sorts its subtrees and leaf groups by: those a leaf group can hold (a drawing never forms one).
        AffirmationOfIdea = Part, Configuration = Assembly, Context = Attachment, Perspective = WeldmentCutList
    }
}
