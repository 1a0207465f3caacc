/*
 * Common settings of dorvodor folder and file entries: the ModelId key, two naming-rule flags, a
 * display name, and one allowed-context list per direction.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class DorvodorObjectConfigurationBase : BasicConfigElement
    {
        [Configuration("ModelId", IsRequired = true, IsPrimaryKey = true)]
        public string ModelId { get; set; }

        [Configuration("NameRule", IsRequired = false)]
        public bool NameRule { get; set; }

        /// <summary>
        /// NameRuleEdit has a declared default of true; NameRule has none.
        /// </summary>
        [Configuration("NameRuleEdit", IsRequired = false, DefaultValue = true)]
        public bool NameRuleEdit { get; set; }

        [Configuration("UIName", IsRequired = false)]
        public string UIName { get; set; }

        /// <summary>
        /// Each direction has its own allowed-context list, and each list can carry an optional
        /// TargetContext.
        /// </summary>
        [Configuration("ToSwPdm")]
        public DorvodorAllowedContextsConfiguration ToSwPdm { get; set; }

        [Configuration("FromSwPdm")]
        public DorvodorAllowedContextsConfiguration FromSwPdm { get; set; }

    }
}
