/*
 * Attribute naming the config section a class maps to, fixed at construction; the section classes
 * pass SWPDMConfigManager constants as that name.
 */
using System;

namespace SW.Common.Configs.Attributes
{
    public class ConfigurationSectionAttribute : Attribute
    {
        #region Fields
        private readonly string _sectionName;
        #endregion

        #region Properties
        public string SectionName
        {
            get { return _sectionName; }
        }
        #endregion

        #region Constructors
        public ConfigurationSectionAttribute(string sectionName)
        {
            _sectionName = sectionName;
        }
        #endregion
    }
}
