/*
 * One context entry keyed by ModelId, with an optional Fields collection that
 * FindVariableConfiguration searches by variable name.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class DorvodorContextConfiguration : BasicConfigElement
    {
        [Configuration("ModelId", IsRequired = true, IsPrimaryKey = true)]
        public string ModelId { get; set; }

        [Configuration("Fields", IsRequired = false)]
        public DorvodorFieldsConfiguration Fields { get; set; }
        /// <summary>
        /// The text form is the ModelId key.
        /// </summary>
        public override string ToString()
        {
            return ModelId;
        }
    }
}
