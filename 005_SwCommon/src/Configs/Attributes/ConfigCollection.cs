/*
 * Attribute that marks a collection type with the tag name of its elements and, optionally, the
 * name of the element type. The tag name comes only through the constructor, while the type name
 * is given as a named argument, as EpdmFoldersConfiguration does with "Folder" and
 * "EpdmFolderConfiguration".
 */
using System;

namespace SW.Common.Configs.Attributes
{
    public class ConfigCollection : Attribute
    {
        #region Members
        private string _elementsTagName = string.Empty;
        /// <summary>
        /// Stays empty when a usage of the attribute omits ElementsTypeName.
        /// </summary>
        private string _elementsTypeName = string.Empty;

        public string ElementsTagName
        {
            get
            {
                return _elementsTagName;
            }
            set
            {
                _elementsTagName = value;
            }
        }

        public string ElementsTypeName
        {
            get
            {
                return _elementsTypeName;
            }
            set
            {
                _elementsTypeName = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elementsTagName">Tag name for collection elements</param>
        public ConfigCollection(string elementsTagName)
        {
            _elementsTagName = elementsTagName;
        }
        #endregion
    }
}
