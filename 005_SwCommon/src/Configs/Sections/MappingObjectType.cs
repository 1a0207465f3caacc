using System;
using SW.Common.Helpers;
using System.ComponentModel;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Type of items that can be mapped
    /// </summary>
    public enum MappingObjectType
    {
        /// <summary>
        /// Descriptions are resource keys for the display names.
        /// </summary>
        [Description("ResMappingObjectTypeFile")]
        File,
        [Description("ResMappingObjectTypeFolder")]
        Folder

    }
}
