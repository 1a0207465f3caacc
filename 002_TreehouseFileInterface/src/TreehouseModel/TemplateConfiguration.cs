/*
 * Represents one named configuration of a template: its name, its parent's name, whether it is
 * active, and its own custom properties. The first constructor turns raw typed properties into
 * custom property objects. The serialization pair writes all four values but reads the properties
 * back only when SerializationHelper reports a version newer than Version0002.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TreehouseFileInterface;

namespace TreehouseModel
{
    [Serializable]
    public class TemplateConfiguration : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Initialised here, so the collection is empty when an older stream supplies no
        /// properties.
        /// </summary>
        CustomProperties customProperties = new CustomProperties();
        public string ConfigurationName { get; private set; }
        public string ParentConfigurationName { get; private set; }
        public CustomProperties CustomProperties
        {
            get
            {
                return this.customProperties;
            }
        }

        public bool IsActive { get; private set; } // whether or not it's the default (active) configuration

        /// <summary>
        /// Each raw property is converted according to its type; types other than the four handled
        /// are dropped, and string properties get an empty third argument.
        /// </summary>
        public TemplateConfiguration(string configurationName, string parentConfigurationName, bool active, List<UnparsedCustomProperty> rawProps)
        {
            this.ConfigurationName = configurationName;
            this.ParentConfigurationName = parentConfigurationName;
            this.IsActive = active;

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
        }

        /// <summary>
        /// Reads entries under the names GetObjectData writes. Streams at Version0002 or earlier
        /// hold no customProperties entry, so for them the collection stays empty.
        /// </summary>
        public TemplateConfiguration(SerializationInfo info, StreamingContext context)
        {
            this.ConfigurationName = (string)info.GetValue("ConfigurationName", typeof(String));
            this.ParentConfigurationName = (string)info.GetValue("ParentConfigurationName", typeof(String));
            this.IsActive = info.GetBoolean("IsActive");
            if(SerializationHelper.Singleton.Version > SerializationHelper.FileVersion.Version0002)
                this.customProperties = (CustomProperties)info.GetValue("customProperties", typeof(CustomProperties));
        }

        /// <summary>
        /// Always writes customProperties, which matches the version check on reading because new
        /// helpers report Version0010.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ConfigurationName", this.ConfigurationName);
            info.AddValue("ParentConfigurationName", this.ParentConfigurationName);
            info.AddValue("IsActive", this.IsActive);
            info.AddValue("customProperties", this.customProperties);
        }
    }

}
