/*
 * BOM settings of one Epdm file entry, reached through EpdmFileConfiguration.Bom. It implements
 * IBomConfiguration alongside SweBomConfiguration. Here BomType is bound to a BomType attribute;
 * in SweBomConfiguration it is bound to BomSource.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;
using SW.Common.Interfaces;

namespace SW.Common.Configs.Sections
{
    public class EpdmBomConfiguration : BasicConfigElement, IBomConfiguration
    {
        [Configuration("BomType", IsRequired = true)]
        public string BomType { get; set; }

        /// <summary>
        /// Marked required, yet it carries a declared default of false.
        /// </summary>
        [Configuration("Derived", IsRequired = true, DefaultValue = false)]
        public bool Derived { get; set; }

        [Configuration("Function")]
        public string Function { get; set; }

        [Configuration("Location")]
        public string Location { get; set; }
       
        [Configuration("Quantity")]
        public string Quantity { get; set; }

        [Configuration("Tag")]
        public string Tag { get; set; }

        [Configuration("PartID")]
        public string PartID { get; set; }

        [Configuration("ChildModelConfig")]
        public string ChildModelConfig { get; set; }
    }
}
