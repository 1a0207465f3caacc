/*
 * Reads custom properties, summary fields and per-configuration properties from SOLIDWORKS files.
 * For a path, SWUtils.IsFileOpen picks the route. A file open in SOLIDWORKS is read through the
 * running application's API, reusing the open document or opening it silently, and any other file
 * is opened read-only through the Document Manager by OpenDocument. Overloads that take an open
 * document close it only when their close flag is true. Every property reader drops a
 * UNIT_OF_MEASURE entry whose type maps to Unknown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Resources;

using SW = SolidWorks.Interop.sldworks;
using SWConst = SolidWorks.Interop.swconst;
using SWDocMgr = SolidWorks.Interop.swdocumentmgr;
using TreehouseModel;
using TreehouseObjectLib;
using System.Threading.Tasks;
using System.Windows.Threading;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.sldworks;
using System.Diagnostics.CodeAnalysis;
using SolidWorks.Interop.swdocumentmgr;

namespace TreehouseFileInterface
{
    public class SWPropertiesGetter
    {
        /// <summary>
        /// OpenDocument replaces this on every call, and in the shown code it is read only there.
        /// </summary>
        private static SwDMApplication solidworksDocumentManager;

        /// <summary>
        /// The document is closed when opening reports an error; on success it is returned open and
        /// the caller closes it.
        /// </summary>
        private static ISwDMDocument OpenDocument(string filename)
        {
            // A new class factory and Document Manager application are created for each open,
            // using the licence key from SwVersion.
            SwDMClassFactory swClassFact = (SwDMClassFactory)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")));
            solidworksDocumentManager = swClassFact.GetApplication(SwVersion.SwDocumentManagerLicenseKey());
            SwDmDocumentType swDocType = GetDocumentType(filename);

            SwDmDocumentOpenError swOpenDocError;
            ISwDMDocument swDocument = solidworksDocumentManager.GetDocument(filename, swDocType, true /* Read Only */, out swOpenDocError);
            try
            {
                // Each error code becomes an exception whose message is the application resource
                // stored under that key. FindResource itself throws when a key is missing, and
                // that exception takes the same cleanup path.
                switch (swOpenDocError)
                {
                    case SwDmDocumentOpenError.swDmDocumentOpenErrorFail:
                        throw new Exception(Application.Current.FindResource("Document manager error opening file.").ToString());

                    case SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound:
                        throw new Exception(Application.Current.FindResource("Document manager file not found.").ToString());

                    case SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW:
                        throw new Exception(Application.Current.FindResource("Document manager cannot open a non SOLIDWORKS file.").ToString());

                    case SwDmDocumentOpenError.swDmDocumentOpenErrorNone:
                        return swDocument;
                    default:
                        throw new Exception(Application.Current.FindResource("Document manager unknown error.").ToString());
                }
            }
            catch
            {
                // GetDocument can return a document along with an error code, so the document is
                // closed before the exception is rethrown with its original stack.
                if (swDocument != null)
                {
                    swDocument.CloseDoc();
                }
                throw;
            }
        }

        /// <summary>
        /// Translate a document manager property type into one we can see from the local app
        /// </summary>
        public static UnparsedCustomProperty.PropertyType GetPropertyType(SwDmCustomInfoType type)
        {
            // Every other value, including swDmCustomInfoUnknown, becomes Unknown. Together with
            // the UNIT_OF_MEASURE name, that is what the readers use to drop an entry.
            switch (type)
            {
                case SwDmCustomInfoType.swDmCustomInfoText:
                    return UnparsedCustomProperty.PropertyType.String;

                case SwDmCustomInfoType.swDmCustomInfoDate:
                    return UnparsedCustomProperty.PropertyType.Date;

                case SwDmCustomInfoType.swDmCustomInfoNumber:
                    return UnparsedCustomProperty.PropertyType.Number;

                case SwDmCustomInfoType.swDmCustomInfoYesOrNo:
                    return UnparsedCustomProperty.PropertyType.YesNo;

                default:
                    return UnparsedCustomProperty.PropertyType.Unknown;
            }
        }

        /// <summary>
        /// On the Document Manager route, opening errors reach the caller as exceptions from
        /// OpenDocument.
        /// </summary>
        public static List<UnparsedCustomProperty> GetDocumentCustomProperties(string filename, AppSettings settings)
        {
            // If file is open in Solidworks, get it through API instead
            if (SWUtils.IsFileOpen(filename, settings))
            {
                return GetDocumentCustomPropertiesFromAPI(filename, settings);
            }
            else
            {
                return GetDocumentCustomPropertiesFromDocMan(filename);
            }
        }

        /// <summary>
        /// Reads document-level properties through the SOLIDWORKS API in name order and skips empty
        /// names. The resolved value is always empty because only the raw value is read. A zero
        /// count gives an empty list, but the document is still closed when close is true.
        /// </summary>
        public static List<UnparsedCustomProperty> GetDocumentCustomPropertiesFromAPI(SWApp swApp, ModelDoc2 doc, bool close)
        {
            List<UnparsedCustomProperty> props = new List<UnparsedCustomProperty>();
            var count = doc.GetCustomInfoCount();
            if (count > 0)
            {
                var names = (string[])doc.GetCustomInfoNames();

                var names_list = new List<string>(names);
                if (names.Length > 0)
                {
                    foreach (var name in names_list)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            // An empty configuration name addresses the document-level properties
                            // rather than those of a configuration.
                            string customPropVal = doc.GetCustomInfoValue("", name);
                            // The API returns the type as an int, which is cast to the Document
                            // Manager enum so that GetPropertyType can map it.
                            int type = doc.GetCustomInfoType3("", name);
                            UnparsedCustomProperty p = new UnparsedCustomProperty(name, customPropVal, GetPropertyType((SwDmCustomInfoType)type), "");
                            if (!(p.name == "UNIT_OF_MEASURE" && p.type == UnparsedCustomProperty.PropertyType.Unknown))
                                props.Add(p);
                        }
                    }
                }
            }

            if (close)
            {
                // The document is closed by its path, and only when the caller marked it as opened
                // for this read.
                swApp.TheApp.CloseDoc(doc.GetPathName());
            }

            return props;
        }

        /// <summary>
        /// A document already open in SOLIDWORKS is reused and left open. Otherwise the file is
        /// opened silently, and the reader closes it afterwards.
        /// </summary>
        private static List<UnparsedCustomProperty> GetDocumentCustomPropertiesFromAPI(string filename, AppSettings settings)
        {
            SWApp theApp = SWUtils.GetSolidworksApp(settings);
            bool close = true;
            ModelDoc2 doc = theApp.TheApp.GetOpenDocument(filename);
            int errors = 0;
            int warnings = 0;
            if (doc != null)
            {
                close = false;
            }
            else
            {
                // The Document Manager document type is cast to int for the document-type argument
                // of OpenDoc6.
                doc = theApp.TheApp.OpenDoc6(filename, (int)GetDocumentType(filename), (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }

            return GetDocumentCustomPropertiesFromAPI(theApp, doc, close);
        }

        /// <summary>
        /// Fetches each name's value on parallel threads and stores the entries in a concurrent
        /// dictionary keyed by name. The result therefore does not follow the name order, and for a
        /// repeated name whichever thread adds first is kept. Through ISwDMDocument5 the resolved
        /// value is filled in; on the fallback path it stays empty.
        /// </summary>
        public static List<UnparsedCustomProperty> GetDocumentCustomPropertiesFromDocMan(ISwDMDocument swDocument, bool close)
        {
            ConcurrentDictionary<string, UnparsedCustomProperty> props =
                new ConcurrentDictionary<string, UnparsedCustomProperty>();

            var count = swDocument.GetCustomPropertyCount();
            if (count > 0)
            {
                var names = (string[])swDocument.GetCustomPropertyNames();
                if (names.Length > 0)
                {
                    Parallel.ForEach(names, (customPropertyName) =>
                    {
                        if (!string.IsNullOrEmpty(customPropertyName))
                        {
                            string customPropertyValue = string.Empty;
                            string customPropertyResolvedValue = string.Empty;
                            SwDmCustomInfoType propertyType = SwDmCustomInfoType.swDmCustomInfoUnknown;

                            // If GetCustomPropertyValues is present, use that otherwise revert to GetCustomProperty
                            ISwDMDocument5 document5 = swDocument as ISwDMDocument5;

                            if (document5 != null)
                            {
                                customPropertyValue = document5.GetCustomPropertyValues(customPropertyName, out propertyType,
                                                                                  out customPropertyResolvedValue);
                            }
                            else
                            {
                                customPropertyValue = swDocument.GetCustomProperty(customPropertyName, out propertyType);
                            }                
                            UnparsedCustomProperty p = new UnparsedCustomProperty(customPropertyName, customPropertyValue, GetPropertyType(propertyType), customPropertyResolvedValue);
                            if (p.name == "UNIT_OF_MEASURE" && p.type == UnparsedCustomProperty.PropertyType.Unknown)
                                return;
                            props.TryAdd(customPropertyName, p);
                        }
                    });
                }
            }

            if (close)
            {
                swDocument.CloseDoc();
            }

            // Copies the values into a new list, in whatever order the dictionary enumerates them.
            return new List<UnparsedCustomProperty>(props.Values);
        }

        /// <summary>
        /// Get the custom properties for a configuration
        /// </summary>
        public static List<UnparsedCustomProperty> GetConfigSpecificCustomProperties(ISwDMConfiguration swConfiguration)
        {
            // Unlike the document-level reader, this one runs sequentially. The list keeps the
            // name order and keeps repeated names.
            List<UnparsedCustomProperty> props = new List<UnparsedCustomProperty>();


            var count = swConfiguration.GetCustomPropertyCount();
            if (count > 0)
            {
                var names = (string[])swConfiguration.GetCustomPropertyNames();
                if (names.Length > 0)
                {
                    // Declared outside the loop, but both branches assign it before use, so no
                    // value carries over from one name to the next.
                    string customPropertyValue = string.Empty;

                    foreach(string name in names)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            string customPropertyResolvedValue = string.Empty;
                            
                            SwDmCustomInfoType propertyType = SwDmCustomInfoType.swDmCustomInfoUnknown;

                            // If GetCustomPropertyValues is present uses that otherwise revert to GetCustomProperty
                            ISwDMConfiguration5 configuration5 = swConfiguration as ISwDMConfiguration5;

                            if (configuration5 != null)
                            {
                                customPropertyValue = configuration5.GetCustomPropertyValues(name, out propertyType,
                                                                                  out customPropertyResolvedValue);
                            }
                            else
                            {
                                customPropertyValue = swConfiguration.GetCustomProperty(name, out propertyType);
                            }  

                            UnparsedCustomProperty p = new UnparsedCustomProperty(name, customPropertyValue, GetPropertyType(propertyType), customPropertyResolvedValue);
                            if (p.name == "UNIT_OF_MEASURE" && p.type == UnparsedCustomProperty.PropertyType.Unknown)
                                continue;
                            props.Add(p);
                        }
                    }
                    
                }
            }
            return props;
        }

        /// <summary>
        /// Opens the file read-only and passes close=true, so the document is closed after reading.
        /// An opening failure throws from OpenDocument before anything is read.
        /// </summary>
        private static List<UnparsedCustomProperty> GetDocumentCustomPropertiesFromDocMan(string filename)
        {
            ISwDMDocument swDocument = OpenDocument(filename);

            return GetDocumentCustomPropertiesFromDocMan(swDocument, true);
        }

        /// <summary>
        /// Build a list of template configurations for the document.
        /// </summary>
        public static List<TemplateConfiguration> GetDocumentConfigurations(string filename)
        {
            var configurations = new List<TemplateConfiguration>();

            SWDocMgr.ISwDMDocument swDocument = OpenDocument(filename);

            // A drawing template gives an empty list. The test is on the upper-cased full name
            // ending in DRWDOT, and the document is closed first.
            if (swDocument.FullName.ToUpper().EndsWith("DRWDOT"))
            {
                swDocument.CloseDoc();
                return configurations;
            }

            // Compared against each name below to mark exactly the configuration that matches the
            // active name.
            string activeConfigName = swDocument.ConfigurationManager.GetActiveConfigurationName();

            var configurationNames = (swDocument.ConfigurationManager.GetConfigurationNames() as string[]);

            // A null name array gives an empty list, and the document is still closed afterwards.
            if (configurationNames != null)
            {
                foreach (string configName in configurationNames)
                {
                    // Each entry carries the configuration's name, its parent's name, whether it
                    // is the active one, and its own custom properties.
                    SWDocMgr.ISwDMConfiguration configuration = swDocument.ConfigurationManager.GetConfigurationByName(configName);
                    List<UnparsedCustomProperty> props = GetConfigSpecificCustomProperties(configuration);

                    configurations.Add(new TemplateConfiguration(configName, configuration.GetParentConfigurationName(), (configName == activeConfigName), props));
                }
            }

            swDocument.CloseDoc();

            return configurations;
        }

        /// <summary>
        /// Same routing as GetDocumentCustomProperties, applied to the author, keywords, comments,
        /// title and subject fields.
        /// </summary>
        public static SWDefaultProperties GetDocumentDefaultProperties(string filename, AppSettings settings)
        {
            // If file is open in Solidworks, get it through API instead
            if (SWUtils.IsFileOpen(filename, settings))
            {
                return GetDocumentDefaultPropertiesFromAPI(filename, settings);
            }
            else
            {
                return GetDocumentDefaultPropertiesFromDocMan(filename);
            }
        }

        public static SWDefaultProperties GetDocumentDefaultPropertiesFromAPI(SWApp swApp, ModelDoc2 doc, bool close)
        {
            // The summary fields are read by the names the exporter writes them under, in the
            // constructor's order author, keywords, comments, title, subject, matching the
            // Document Manager version below.
            SWDefaultProperties dp = new SWDefaultProperties(doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoAuthor], doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoKeywords],
                doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoComment], doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoTitle], doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoSubject]);

            if (close)
            {
                swApp.TheApp.CloseDoc(doc.GetPathName());
            }

            return dp;
        }

        /// <summary>
        /// Same open-or-reuse rule as the custom property path: a document that was already open
        /// stays open, and one opened here is closed after reading.
        /// </summary>
        private static SWDefaultProperties GetDocumentDefaultPropertiesFromAPI(string filename, AppSettings settings)
        {
            SWApp theApp = SWUtils.GetSolidworksApp(settings);
            bool close = true;
            ModelDoc2 doc = theApp.TheApp.GetOpenDocument(filename);
            int errors = 0;
            int warnings = 0;
            if (doc != null)
            {
                close = false;
            }
            else
            {
                doc = theApp.TheApp.OpenDoc6(filename, (int)GetDocumentType(filename), (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }

            return GetDocumentDefaultPropertiesFromAPI(theApp, doc, close);
        }

        /// <summary>
        /// Reads the five summary fields directly from the document, in the same constructor order
        /// as the API reader.
        /// </summary>
        public static SWDefaultProperties GetDocumentDefaultPropertiesFromDocMan(ISwDMDocument swDocument, bool close)
        {
            SWDefaultProperties dp = new SWDefaultProperties(swDocument.Author, swDocument.Keywords, swDocument.Comments, swDocument.Title, swDocument.Subject);

            if (close)
            {
                swDocument.CloseDoc();
            }

            return dp;
        }

        /// <summary>
        /// Always opens the document itself and has the reader close it.
        /// </summary>
        private static SWDefaultProperties GetDocumentDefaultPropertiesFromDocMan(string filename)
        {
            ISwDMDocument swDocument = OpenDocument(filename);

            return GetDocumentDefaultPropertiesFromDocMan(swDocument, true);
        }

        /// <summary>
        /// Maps by lower-cased extension, so .SLDPRT and .sldprt give the same type. Any other
        /// extension, or none at all, gives swDmDocumentUnknown.
        /// </summary>
        private static SwDmDocumentType GetDocumentType(string documentPath)
        {
            SwDmDocumentType documentType;
            string extension = Path.GetExtension(documentPath).ToLowerInvariant();
            switch (extension)
            {
                case ".prt":
                case ".sldprt":
                case ".prtdot": // These seem to work but don't actually show up in pickers... for now though we need the reference to be intact
                    documentType = SwDmDocumentType.swDmDocumentPart;
                    break;
                case ".asm":
                case ".sldasm":
                case ".asmdot":
                    documentType = SwDmDocumentType.swDmDocumentAssembly;
                    break;
                case ".drw":
                case ".slddrw":
                case ".drwdot":
                    documentType = SwDmDocumentType.swDmDocumentDrawing;
                    break;
                default:
                    documentType = SwDmDocumentType.swDmDocumentUnknown;
                    break;
            }
            return documentType;
        }
    }
}
