/*
 * Describes one document template: its type (part, assembly or drawing, taken from the template's
 * file extension), its path and the name cut from it, its summary and custom properties, and its
 * configurations. The public constructor fills the configurations from the template file through
 * SWPropertiesGetter and adds one if none come back. The deserialization constructor reads the
 * configurations from the stream, or rebuilds them when SerializationHelper reports Version0001 or
 * older. The DocumentType and TemplatePath setters keep typeEnum and templateName in step,
 * NextUniqueName proposes new file names from a counter, and CompareOrder sorts templates as
 * assembly, then part, then drawing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using TreehouseFileInterface;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    [Serializable]
    public class DocumentTemplate : System.Runtime.Serialization.ISerializable
    {
        private string documentType;
        private string templatePath;
        /// <summary>
        /// Counter behind NextUniqueName; every read of that property raises it.
        /// </summary>
        private int numberOfTemplateInstances;
        private string templateName;
        private SWDefaultProperties defaultProperties;
        private List<TemplateConfiguration> templateConfigurations;
        /// <summary>
        /// Enum form of documentType, refreshed only by the DocumentType setter and never
        /// serialized.
        /// </summary>
        private DocumentTypeEnum typeEnum;
        /// <summary>
        /// Starts empty; the public constructor fills it and the deserialization constructor
        /// replaces it.
        /// </summary>
        private CustomProperties customProperties = new CustomProperties();

        /// <summary>
        /// Reads entries under the names GetObjectData writes. DocumentType goes through its setter
        /// so that typeEnum, which is not stored, is recomputed.
        /// </summary>
        protected DocumentTemplate(SerializationInfo info, StreamingContext context)
        {
            this.DocumentType = info.GetString("documentType");
            this.templatePath = info.GetString("templatePath");
            this.numberOfTemplateInstances = info.GetInt32("numberOfTemplateInstances");
            this.templateName = info.GetString("templateName");
            this.customProperties = (CustomProperties)info.GetValue("customProperties", typeof(CustomProperties));
            this.defaultProperties = (SWDefaultProperties)info.GetValue("defaultProperties", typeof(SWDefaultProperties));

            // Relies on SerializationHelper.Singleton holding the version of the stream being
            // read; if none has been set, Singleton creates one at Version0010 and this branch is
            // taken. Version0001 streams and older carry no configurations, so they are rebuilt
            // from the template file if it still exists, otherwise from a single active
            // configuration named Default.
            if (SerializationHelper.Singleton.Version > SerializationHelper.FileVersion.Version0001)
            {
                this.templateConfigurations = (List<TemplateConfiguration>)info.GetValue("templateConfigurations", typeof(List<TemplateConfiguration>));
            }
            else
            {
                if (File.Exists(this.templatePath))
                {
                    this.templateConfigurations = SWPropertiesGetter.GetDocumentConfigurations(this.templatePath);
                    if (this.templateConfigurations.Count == 0)
                    {
                        this.templateConfigurations.Add(new TemplateConfiguration("Default", "", true, new List<UnparsedCustomProperty>()));
                    }
                }
                else
                {
                    this.templateConfigurations = new List<TemplateConfiguration>();
                    this.templateConfigurations.Add(new TemplateConfiguration("Default", "", true, new List<UnparsedCustomProperty>()));
                }
            }
        }

        /// <summary>
        /// Writes seven entries; typeEnum is left out because the constructor derives it from
        /// documentType.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("documentType", this.documentType);
            info.AddValue("templatePath", this.templatePath);
            info.AddValue("numberOfTemplateInstances", this.numberOfTemplateInstances);
            info.AddValue("templateName", this.templateName);
            info.AddValue("customProperties", this.customProperties);
            info.AddValue("defaultProperties", this.defaultProperties);
            info.AddValue("templateConfigurations", this.templateConfigurations);
        }

        public string DocumentType
        {
            get { return this.documentType; }
            // Also refreshes typeEnum through DocumentTypes.GetEnumForType, so "part" gives
            // DocumentTypeEnum.Part and any string it does not know gives Unknown.
            set
            {
                this.documentType = value;
                this.typeEnum = DocumentTypes.GetEnumForType(value);
            }
        }

        public DocumentTypeEnum DocumentTypeEnum
        {
            get
            {
                return this.typeEnum;
            }
        }

        /// <summary>
        /// Sort key used by CompareOrder: assembly 0, part 1, drawing 2 and any other type 4, so
        /// unrecognised types sort last.
        /// </summary>
        public int DocumentOrder
        {
            get
            {
                switch (this.documentType)
                {
                    case "assembly":
                        return 0;
                    case "part":
                        return 1;
                    case "drawing":
                        return 2;
                    default:  // this shouldn't happen
                        return 4;
                }
            }
        }

        /// <summary>
        /// Extension of documents made from this template, e.g. ".sldprt" for a part; see
        /// GetExtension.
        /// </summary>
        public string Extension
        {
            get
            {
                return GetExtension(this.documentType);
            }
        }

        /// <summary>
        /// These checks compare case-sensitively against the same literals that DocumentTypes
        /// defines as constants.
        /// </summary>
        public bool IsPart
        {
            get
            {
                return (this.DocumentType == "part");
            }
        }

        public bool IsAssembly
        {
            get
            {
                return (this.DocumentType == "assembly");
            }
        }

        public bool IsDrawing
        {
            get
            {
                return (this.DocumentType == "drawing");
            }
        }

        public string TemplatePath
        {
            get { return this.templatePath; }
            // Assigning a path re-derives TemplateName; an empty string keeps the old name and a
            // path with no '.' throws.
            set
            {
                this.templatePath = value;
                this.UpdateTemplateName();
            }
        }

        public int NumberOfTemplateInstances
        {
            get { return this.numberOfTemplateInstances; }
            set { this.numberOfTemplateInstances = value; }
        }

        public string TemplateName
        {
            get { return this.templateName; }
        }

        public List<TemplateConfiguration> TemplateConfigurations
        {
            get
            {
                return this.templateConfigurations;
            }
        }

        public CustomProperties MyCustomProperties
        {
            get { return this.customProperties; }
        }

        public SWDefaultProperties DefaultProperties
        {
            get { return this.defaultProperties; }
        }

        /// <summary>
        /// Each read increments NumberOfTemplateInstances and appends it to TemplateName, so name
        /// Bracket with counter 2 yields Bracket3. It keeps changing the counter until
        /// DocumentNode.FilenameIsUnique accepts the candidate plus Extension. Reading this
        /// property therefore changes state.
        /// </summary>
        public string NextUniqueName
        {
            get
            {
                string toReturn;
                toReturn = this.TemplateName + (++this.NumberOfTemplateInstances).ToString();
                while (!DocumentNode.FilenameIsUnique(toReturn + this.Extension))
                {
                    toReturn = this.TemplateName + (this.NumberOfTemplateInstances++).ToString();
                }
                return toReturn;
            }
        }

        /// <summary>
        /// templPath is stored in the field directly, bypassing the TemplatePath setter;
        /// templateName is set by the UpdateTemplateName call at the end.
        /// </summary>
        public DocumentTemplate(string templPath, List<UnparsedCustomProperty> rawProps, SWDefaultProperties defaultProperties)
        {
            this.templatePath = templPath;
            this.defaultProperties = defaultProperties;

            // Configurations are read from the file before the extension is checked, so a path
            // with an unsupported extension still reaches SWPropertiesGetter before the exception
            // below.
            this.templateConfigurations = SWPropertiesGetter.GetDocumentConfigurations(templPath);

            if (this.templateConfigurations.Count == 0)
            {
                this.templateConfigurations.Add(new TemplateConfiguration("Default", "", true, new List<UnparsedCustomProperty>()));
            }

            // The match ignores case, so "Plate.PRTDOT" becomes a part; any other extension aborts
            // construction with a message looked up in the application's resources.
            string ext = Path.GetExtension(templPath).ToLower();
            switch (ext)
            {
                case ".prtdot":
                    this.DocumentType = "part";
                    break;
                case ".asmdot":
                    this.DocumentType = "assembly";
                    break;
                case ".drwdot":
                    this.DocumentType = "drawing";
                    break;
                default:
                    throw new ApplicationException(Application.Current.FindResource("Invalid template extension: ").ToString() + Path.GetExtension(templPath));
            }

            // Raw properties become typed custom properties; a type outside these four cases is
            // skipped without error.
            foreach (UnparsedCustomProperty p in rawProps)
            {
                switch (p.type)
                {
                    case UnparsedCustomProperty.PropertyType.Date:
                        this.customProperties.Add(new CustomDateProperty(p.name, p.value));
                        break;
                    case UnparsedCustomProperty.PropertyType.Number:
                        this.customProperties.Add(new CustomNumberProperty(p.name, p.value));
                        break;
                    case UnparsedCustomProperty.PropertyType.String:
                        this.customProperties.Add(new CustomStringProperty(p.name, p.value, ""));
                        break;
                    case UnparsedCustomProperty.PropertyType.YesNo:
                        this.customProperties.Add(new CustomYesNoProperty(p.name, p.value));
                        break;
                }
            }

            this.UpdateTemplateName();
        }

        /// <summary>
        /// Takes the text between the last '/' or '\' and the last '.'. For "C:\t\Bracket.prtdot"
        /// the separator is at 4 and the dot at 12, giving Substring(5, 7) = "Bracket". Without a
        /// separator the name starts at index 0, so "Bracket.prtdot" also gives "Bracket".
        /// </summary>
        private void UpdateTemplateName()
        {
            // An empty path returns early and leaves templateName as it was.
            if (this.templatePath == "")
            {
                return;
            }
            int nameBegin = this.templatePath.LastIndexOfAny("/\\".ToCharArray());
            int nameEnd = this.templatePath.LastIndexOf('.');
            if (nameEnd < 0)
            {
                throw new ApplicationException(Application.Current.FindResource("Document template does not have an extension.").ToString());
            }
            if (nameBegin < 0)
            { // there is no path separator
                this.templateName = this.templatePath.Substring(0, nameEnd);
            }
            else
            {
                this.templateName = this.templatePath.Substring(nameBegin + 1, nameEnd - (nameBegin + 1));
            }
        }

        /// <summary>
        /// Picks the first configuration flagged active, in list order; failing that, one named
        /// Default; failing that, the first in the list. For example, [A, Default, B(active)] gives
        /// B and [A, Default] gives Default. A null or empty list reports Default.
        /// </summary>
        public string ActiveConfiguration
        {
            get
            {
                if (this.templateConfigurations == null || this.templateConfigurations.Count == 0)
                {
                    return "Default";
                }
                bool hasDefault = false;
                foreach (TemplateConfiguration conf in this.templateConfigurations)
                {
                    if (conf.IsActive)
                    {
                        return conf.ConfigurationName;
                    }
                    if (conf.ConfigurationName == "Default")
                    {
                        hasDefault = true;
                    }
                }
                if (hasDefault)
                    return "Default";
                return this.templateConfigurations[0].ConfigurationName;
            }
        }


        /// <summary>
        /// Prefers a configuration named Default and returns as soon as it finds one. Otherwise it
        /// takes the last active one, because later matches overwrite defaultActive, and otherwise
        /// the first. For example, [A(active), B(active)] gives B, and [A(active), Default] gives
        /// Default.
        /// </summary>
        public string DefaultConfiguration
        {
            get
            {
                if (this.templateConfigurations == null || this.templateConfigurations.Count == 0)
                {
                    return "Default";
                }
                string defaultActive = "";
                foreach (TemplateConfiguration conf in this.templateConfigurations)
                {
                    if (conf.ConfigurationName == "Default")
                    {
                        return conf.ConfigurationName;
                    }
                    if (conf.IsActive)
                    {
                        defaultActive = conf.ConfigurationName;
                    }
                }
                if (defaultActive != "")
                {
                    return defaultActive;
                }
                return this.templateConfigurations[0].ConfigurationName;
            }
        }

        /// <summary>
        /// Maps a type string to its file extension; any other input yields "unknown", which has no
        /// leading dot.
        /// </summary>
        public static string GetExtension(string type)
        {
            switch (type)
            {
                case "assembly":
                    return ".sldasm";
                case "part":
                    return ".sldprt";
                case "drawing":
                    return ".slddrw";
                default:
                    return "unknown";

            }
        }

        /// <summary>
        /// Takes object parameters, so both arguments must be DocumentTemplate or the casts throw
        /// InvalidCastException; ordering follows DocumentOrder.
        /// </summary>
        public static int CompareOrder(object template1, object template2)
        {
            return ((DocumentTemplate)template1).DocumentOrder.CompareTo(((DocumentTemplate)template2).DocumentOrder);
        }
    }
}
