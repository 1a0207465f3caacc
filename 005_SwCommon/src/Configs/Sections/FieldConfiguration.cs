/*
 * Defines the field list and the field entry of an Epdm object. ParentObjectConfig and
 * MappingDirection are not bound to configuration attributes. EpdmObjectConfigurationBase fills
 * them in PostDeserialize and updates the direction when it moves a field.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigCollection("Field", ElementsTypeName = "FieldConfiguration")]
    public class FieldsConfiguration : BasicConfigCollection
    {
        /// <summary>
        /// Back-link to the owning object, set by UpdateFieldMappings.
        /// </summary>
        public EpdmObjectConfigurationBase ParentObjectConfig { get; set; }
        public override BasicConfigElement CreateNewElement()
        {
            return new FieldConfiguration();
        }

        public new FieldConfiguration this[string name]
        {
            get { return (FieldConfiguration)this.GetElement(name); }
        }
    }

    public class FieldConfiguration : BasicConfigElement
    {
        public EpdmObjectConfigurationBase ParentObjectConfig { get; set; }
        /// <summary>
        /// The key used by the indexer, and by RemoveElement and AddElement when a field changes
        /// lists.
        /// </summary>
        [Configuration("Name", IsRequired = true, IsPrimaryKey = true, DefaultValue = "")]
        public string Name { get; set; }

        [Configuration("Value", IsRequired = false)]
        public string Value { get; set; }

        /// <summary>
        /// Create and Write default to true, while Search and Hidden default to false, so an
        /// unconfigured field matches Any.
        /// </summary>
        [Configuration("Create", IsRequired = false, DefaultValue = true)]
        public bool Create { get; set; }

        [Configuration("Write", IsRequired = false, DefaultValue = true)]
        public bool Write { get; set; }

        [Configuration("Search", IsRequired = false, DefaultValue = false)]
        public bool Search { get; set; }

        [Configuration("Hidden", IsRequired = false, DefaultValue = false)]
        public bool Hidden { get; set; }

        public FieldMappingDirection MappingDirection { get; set; }

        /// <summary>
        /// Derives the context from the parent and the current direction, passing no dorvodor
        /// section. It needs ParentObjectConfig to be set.
        /// </summary>
        public string GetTargetContext()
        {
            return ConfigurationHelper.GetTargetContext(ParentObjectConfig.ModelId,
                ParentObjectConfig.ObjectType, MappingDirection, null);
        }

        /// <summary>
        /// Maps the requested direction onto the flag of the same name. Any is true when at least
        /// one flag is set, and an unknown value gives false. Example: Create false, Write true and
        /// Search false matches Write and Any but not Create.
        /// </summary>
        public bool MatchDirection(EpdmFieldDirection direction)
        {
            switch (direction)
            {
                case EpdmFieldDirection.Create:
                    return Create;
                case EpdmFieldDirection.Write:
                    return Write;
                case EpdmFieldDirection.Search:
                    return Search;
                case EpdmFieldDirection.Any:
                    return Search || Create || Write;
                default:
                    return false;
            }            
        }
    }
}
