/*
 * Defines a keyed collection of allowed context names with an optional TargetContext attribute,
 * and its element type, which holds only a Name key. DorvodorObjectConfigurationBase uses this
 * collection for both ToSwPdm and FromSwPdm.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigCollection("AllowedContext", ElementsTypeName = "DorvodorAllowedContextConfiguration")]
    public class DorvodorAllowedContextsConfiguration : BasicConfigCollection
    {
        [Configuration("TargetContext", IsRequired = false)]
        public string TargetContext { get; set; }
        /// <summary>
        /// Entries read from the configuration become DorvodorAllowedContextConfiguration.
        /// </summary>
        public override BasicConfigElement CreateNewElement()
        {
            return new DorvodorAllowedContextConfiguration();
        }

        /// <summary>
        /// Hides the base indexer so lookups by Name return the entry already typed. The cast holds
        /// for entries built by CreateNewElement.
        /// </summary>
        public new DorvodorAllowedContextConfiguration this[string name]
        {
            get { return (DorvodorAllowedContextConfiguration)this.GetElement(name); }
        }
    }

    public class DorvodorAllowedContextConfiguration : BasicConfigElement
    {
        [Configuration("Name", IsRequired = true, IsPrimaryKey = true)]
        public string Name { get; set; }
    }
}
