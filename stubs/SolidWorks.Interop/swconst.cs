// Stand-in for the CAD program's constants (namespace SolidWorks.Interop.swconst): the enums 002
// uses beside swCustomInfoType_e, which 002 declares itself.
namespace SolidWorks.Interop.swconst
{
    /// <summary>
    /// Each enum holds only a few of the members that the real one defines.
    /// </summary>
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swFileLoadError_e { swGenericError = 1, swFileNotFoundError = 2 }
    public enum swFileLocationType_e { swFileLocationsDocuments = 0 }
    public enum swDwgPaperSizes_e { swDwgPaperA4size = 6 }
    public enum swDeleteSelectionOptions_e { swDelete_Absorbed = 1 }
    public enum swSummInfoField_e { swSumInfoSubject = 0, swSumInfoTitle = 1, swSumInfoAuthor = 2, swSumInfoComment = 3, swSumInfoKeywords = 4 }
}
