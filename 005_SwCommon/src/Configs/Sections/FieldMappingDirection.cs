using System.ComponentModel;
using SW.Common.Helpers;


namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Mapping contains the direction of data exchange
    /// </summary>
    public enum FieldMappingDirection
    {
        /// <summary>
        /// Descriptions are resource keys, not display text.
        /// </summary>
        [Description("ResFieldMappingDirectionToPDM")]
        ToPDM,
        [Description("ResFieldMappingDirectionFromPDM")]
        FromPDM
    }
}
