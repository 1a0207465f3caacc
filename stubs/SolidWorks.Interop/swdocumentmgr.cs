// Stand-in for the CAD program's document-manager API (namespace SolidWorks.Interop.swdocumentmgr):
// only the types and members that 002 calls. The class factory accepts no licence key, so every
// reader that goes through it stops at that check (GetApplication gives null).
using System;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swdocumentmgr
{
    public enum SwDmDocumentType { swDmDocumentUnknown = 0, swDmDocumentPart = 1, swDmDocumentAssembly = 2, swDmDocumentDrawing = 3 }

    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone = 0, swDmDocumentOpenErrorFail = 1, swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3
    }

    public enum SwDmCustomInfoType { swDmCustomInfoUnknown = 0, swDmCustomInfoNumber = 3, swDmCustomInfoDouble = 5, swDmCustomInfoYesOrNo = 11, swDmCustomInfoText = 30, swDmCustomInfoDate = 64 }

    public enum SwDmPreviewError { swDmPreviewErrorNone = 0, swDmPreviewErrorNoPreview = 1 }

    [Flags]
    public enum SwDmSearchFilters
    {
        SwDmSearchForPart = 1, SwDmSearchForAssembly = 2, SwDmSearchForDrawing = 4, SwDmSearchInContextReference = 8,
        SwDmSearchRootAssemblyFolder = 16, SwDmSearchExternalReference = 32
    }

    public interface SwDMClassFactory
    {
        SwDMApplication GetApplication(string LicenseKey);
    }

    /// <summary>The class factory that the CLSID names; it accepts no licence key.</summary>
    [ComVisible(true), Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")]
    public class SwDMClassFactoryClass : SwDMClassFactory
    {
        public SwDMApplication GetApplication(string LicenseKey)
        {
            // Every key gives null here, whereas the real factory returns the document-manager
            // application when the key is valid.
            return null;
        }
    }

    /// <summary>
    /// No class in this stub implements this interface or the document, configuration and component
    /// interfaces below, so none of them can be reached through the factory.
    /// </summary>
    public interface SwDMApplication
    {
        ISwDMDocument GetDocument(string FullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result);
        SwDMSearchOption GetSearchOptionObject();
    }

    public interface SwDMSearchOption
    {
        int SearchFilters { get; set; }
        object GetAllSearchPaths();
        bool AddSearchPath(string path);
        void ClearAllSearchPaths();
    }

    public interface ISwDMDocument
    {
        string FullName { get; }
        string Author { get; }
        string Keywords { get; }
        string Comments { get; }
        string Title { get; }
        string Subject { get; }
        ISwDMConfigurationMgr ConfigurationManager { get; }
        int GetCustomPropertyCount();
        object GetCustomPropertyNames();
        string GetCustomProperty(string FieldName, out SwDmCustomInfoType PropertyType);
        object GetAllExternalReferences(SwDMSearchOption pSearchOption);
        int GetVersion();
        void CloseDoc();
    }

    public interface ISwDMDocument5 : ISwDMDocument
    {
        object GetAllExternalReferences2(SwDMSearchOption pSearchOption, out object brokenRefVar);
        string GetCustomPropertyValues(string FieldName, out SwDmCustomInfoType PropertyType, out string ResolvedValue);
    }

    public interface ISwDMDocument11 : ISwDMDocument
    {
        object GetPreviewPNGBitmapBytes(out SwDmPreviewError result);
        object GetPreviewBitmapBytes(out SwDmPreviewError result);
    }

    public interface SwDMDocument18 : ISwDMDocument5, ISwDMDocument11
    {
        object GetAllExternalReferences4(SwDMSearchOption pSearchOption, out object brokenRefVar, out object isVirtual, out object timeStamp);
    }

    public interface ISwDMDocument21 : SwDMDocument18
    {
        object GetAllExternalReferences5(SwDMSearchOption pSearchOption, out object brokenRefVar, out object isVirtual, out object timeStamp, out object imported);
    }

    public interface ISwDMConfigurationMgr
    {
        object GetConfigurationNames();
        string GetActiveConfigurationName();
        ISwDMConfiguration GetConfigurationByName(string ConfigName);
    }

    public interface ISwDMConfiguration
    {
        string Name { get; }
        string GetParentConfigurationName();
        int GetCustomPropertyCount();
        object GetCustomPropertyNames();
        string GetCustomProperty(string FieldName, out SwDmCustomInfoType PropertyType);
    }

    public interface ISwDMConfiguration2 : ISwDMConfiguration
    {
        object GetComponents();
    }

    public interface ISwDMConfiguration5 : ISwDMConfiguration2
    {
        string GetCustomPropertyValues(string FieldName, out SwDmCustomInfoType PropertyType, out string ResolvedValue);
    }

    public interface ISwDMConfiguration11 : ISwDMConfiguration5
    {
        bool IsSpeedPak();
    }

    public interface ISwDMComponent
    {
        string Name { get; }
        string ConfigurationName { get; }
    }

    public interface ISwDMComponent4 : ISwDMComponent
    {
        SwDmDocumentType DocumentType { get; }
        bool IsVirtual { get; }
        bool IsSuppressed();
        bool IsHidden();
        ISwDMDocument GetDocument2(bool allowReadOnly, SwDMSearchOption pSearchOption, out SwDmDocumentOpenError result);
    }

    public interface ISwDMComponent7 : ISwDMComponent4
    {
        string Name2 { get; }
    }
}
