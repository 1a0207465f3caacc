/*
 * Kinds of mapping that are not allowed; each member's Description holds the same text as its
 * name. These include complex mappings, read-only or disallowed targets, static values and
 * duplicates.
 */
using System.ComponentModel;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Mapping restrictions (what not allowed to map)
    /// </summary>
    public enum MappingDirectionRestiction
    {
        [Description("ComplexMapping")]
        ComplexMapping,
        [Description("ReadonlyTarget")]
        ReadonlyTarget,
        [Description("NotAllowedTargetObject")]
        NotAllowedTargetObject,
        [Description("StaticValue")]
        StaticValue,
        [Description("DuplicatedMapping")]
        DuplicatedMapping
    }
}
