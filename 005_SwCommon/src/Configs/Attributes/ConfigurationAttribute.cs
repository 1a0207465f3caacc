/*
 * Attribute that tags a config property with its element name, plus optional flags and a default
 * value given as named arguments. ConfigReflectionHelper.SetupDefaultVaues reads DefaultValue for
 * primitive and string properties and IsNullable for element properties.
 */
using System;

namespace SW.Common.Configs.Attributes
{
    public class ConfigurationAttribute : Attribute
    {        
        public ConfigurationAttribute(string attributeName)
        {
            _name = attributeName;
        }
        #region Members
        private string _name = string.Empty;
        private object _defaultValue;
        private bool _isRequired;
        /// <summary>
        /// Defaults to true, so an element property stays unset by SetupDefaultVaues unless
        /// IsNullable = false is given.
        /// </summary>
        private bool _isNullable = true;
        private bool _isPrimaryKey;
  
        public string Name
        {
            get { return _name; }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        public object DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        public bool IsPrimaryKey
        {
            get { return _isPrimaryKey; }
            set { _isPrimaryKey = value; }
        }
        #endregion

    }
}
