/*
 * Settings for one variable in a context, keyed by Name. CanChangeRuleMappingDirection reads
 * ReadOnly and SerGen from an entry found here to refuse a direction change.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class DorvodorFieldContextConfiguration : BasicConfigElement
    {
        [Configuration("Name", IsRequired = true, IsPrimaryKey = true)]
        public string Name { get; set; }

        [Configuration("Value", IsRequired = false)]
        public bool Value { get; set; }

        /// <summary>
        /// Unlike the other flags, ValueMandatory has a declared default of true.
        /// </summary>
        [Configuration("ValueMandatory", IsRequired = false, DefaultValue = true)]
        public bool ValueMandatory { get; set; }

        [Configuration("PDMVariable", IsRequired = false)]
        public bool PDMVariable { get; set; }

        [Configuration("SerGen", IsRequired = false)]
        public bool SerGen { get; set; }

        [Configuration("ValidateRegex", IsRequired = false)]
        public string ValidateRegex { get; set; }

        [Configuration("ValidateErrorId", IsRequired = false)]
        public string ValidateErrorId { get; set; }

        /// <summary>
        /// When true, CanChangeRuleMappingDirection records ReadonlyTarget. It checks this flag
        /// before SerGen, which instead records NotAllowedTargetObject.
        /// </summary>
        [Configuration("ReadOnly", IsRequired = false)]
        public bool ReadOnly { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
