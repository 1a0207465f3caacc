/*
 * Collection of contexts keyed by ModelId. CreateNewElement makes each entry read a
 * DorvodorContextConfiguration, and the indexer returns it typed.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigCollection("Context", ElementsTypeName = "DorvodorContextConfiguration")]
    public class DorvodorContextsConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new DorvodorContextConfiguration();
        }

        /// <summary>
        /// Contexts[context] in FindVariableConfiguration goes through here. The cast holds for
        /// elements built by CreateNewElement.
        /// </summary>
        public new DorvodorContextConfiguration this[string modelId]
        {
            get { return (DorvodorContextConfiguration)this.GetElement(modelId); }
        }
    }
}
