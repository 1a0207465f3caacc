/*
 * One BOM row, either parsed from a dictionary of column values, built from a file model, or left
 * empty. The column names come from an IBomConfiguration. Manufacturer and Reference are read from
 * fixed attribute keys and combined into the unique ID that becomes FileRefID. Missing attributes
 * are read as empty strings rather than failing.
 */
using System;
using System.Collections.Generic;
using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.Helpers.Validate;
using SW.Common.Interfaces;


namespace SW.Common.Bom
{
    public class BomLine : FileReference
    {
        #region ADV PDM Keys
        /// <summary>
        /// Fixed key names looked up in Attributes, independent of the configured column names.
        /// </summary>
        public const string REFERENCE = "Reference";
        public const string MANUFACTURER = "Manufacturer";
        public const string LIBRARY = "Library";
        public const string COMPONENT_TYPE = "COMPONENT_TYPE";
        public const string CHILDREFERENCES = "CHILDREFERENCES";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string FROMTOLOCATION = "FROMTOLOCATION";
        public const string LENGTH = "LENGTH";
        public const string MARK = "MARK";

        public const string SUPERPART = "kManufacturerPartSuperPart";
        #endregion

        #region SW PDM
        public const string LIBRARYCODE = "LibraryCode"; 
        public const string TYPE = "Type";
        #endregion

        /// <summary>
        /// Plain fields: the constructors and ToQuantityBom set them directly, and they are not
        /// kept in sync with Attributes.
        /// </summary>
        public string Tag;
        public string Location;
        public string Function;
        public string Manufacturer;
        public string Reference;
        public string Description;

        public Dictionary<string, object> Attributes;

        /// <summary>
        /// The row dictionary itself becomes Attributes, not a copy. Each configured column name
        /// must exist as a key in the row. A blank column name gives "" for Tag, Location and
        /// Function, and a Quantity of 1.
        /// </summary>
        public BomLine(Dictionary<string, object> row, Interfaces.IBomConfiguration bomConfig)
        {
            Attributes = row;
            Tag = (string.IsNullOrEmpty(bomConfig.Tag) ? "" : row[bomConfig.Tag]).ToString();
            Location = (string.IsNullOrEmpty(bomConfig.Location) ? "" : row[bomConfig.Location]).ToString();
            Function = (string.IsNullOrEmpty(bomConfig.Function) ? "" : row[bomConfig.Function]).ToString();
            Quantity = string.IsNullOrEmpty(bomConfig.Quantity) ? 1 : Convert.ToDouble(row[bomConfig.Quantity].ToString());
            Manufacturer = GetValueofAttribute(BomLine.MANUFACTURER);
            Reference = GetReferenceFromAttrs();
            // This must run after Manufacturer and Reference are set, because GetUniqueID is built
            // from them.
            FileRefID = GetUniqueID();
            Description = GetValueofAttribute(BomLine.DESCRIPTION);
        }

        private string GetReferenceFromAttrs()
        {
            object value = null;
            Attributes?.TryGetValue(REFERENCE, out value);
            if (value == null)
            { 
                return string.Empty;
            }
            return value.ToString();            
        }

        /// <summary>
        /// Returns an empty string when Attributes is null, when the key is missing, or when the
        /// stored value is null; otherwise it returns the value's ToString.
        /// </summary>
        public string GetValueofAttribute(string attribute)
        {
            object value = null;
            Attributes?.TryGetValue(attribute, out value);
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns the raw stored object, or null when it is absent, without any conversion.
        /// </summary>
        public object GetChildReferenesFromAttrs()
        {
            object value = null;
            Attributes?.TryGetValue(CHILDREFERENCES, out value);
            return value;
        }

        /// <summary>
        /// Sanitizes Manufacturer and Reference with MakeValidFileName and joins them with "_". Two
        /// blank values still give "_", so lines without either field collapse into one group in
        /// ToQuantityBom.
        /// </summary>
        public string GetUniqueID()
        {    
           return StringUtil.MakeValidFileName(Manufacturer) + "_" + StringUtil.MakeValidFileName(Reference);           
        }

        /// <summary>
        /// When FileRefID is blank, it shows a resource text followed by the manufacturer and
        /// reference in parentheses, then ": Tag".
        /// </summary>
        public override string InformationString
        {
            get
            {
                string partID = this.FileRefID;
                if (string.IsNullOrWhiteSpace(partID))
                {
                    partID = ResourceHelper.GetResourceString("PartDontHaveArticleNumber") + " (" + GetValueofAttribute(BomLine.MANUFACTURER) + " " + GetReferenceFromAttrs() + ")" ;
                }
                return $"{partID}: {Tag}";
            }
        }

        public override string ToString()
        {
            return $"{"BomLine"}: {nameof(FileRefID)}: {FileRefID}, {nameof(Tag)}: {Tag}, {nameof(Quantity)}: {Quantity}";
        }
        /// <summary>
        /// This constructor leaves Attributes null. The attribute getters and IsSuperPart
        /// tolerate that.
        /// </summary>
        public BomLine(IBaseFileModel file, int quantity)
        {
            // Sets the base file model; FileRefID is the model's FileName and Quantity is the
            // whole-number count passed in.
            this.fileModel = file;
            this.FileRefID = file.FileName;
            this.Quantity = quantity;
        }

        public BomLine()
        {
            // Starts with an empty dictionary, so attribute lookups on a new line return empty
            // strings.
            Attributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// True only when COMPONENT_TYPE is present and its text matches SUPERPART by EqualsWith.
        /// </summary>
        public bool IsSuperPart()
        {           
            if (this.Attributes != null && this.Attributes.ContainsKey(COMPONENT_TYPE) && this.Attributes[COMPONENT_TYPE].ToString().EqualsWith(SUPERPART))
                return true;

            return false;
        }
    }
}
