/*
 * Built-in file properties available for mapping, each carrying a Description string.
 * CouldNotParse is the first member, so it is the default value of the enum.
 */
using System.ComponentModel;

namespace SW.Common.Configs.Sections
{
    public enum SwPdmFileProperties
    {
        [Description("ResSwPdmFilePropertiesCouldNotParse")]
        CouldNotParse,
        [Description("ResSwPdmFilePropertiesID")]
        ID,
        [Description("ResSwPdmFilePropertiesFileName")]
        FileName,
        [Description("ResSwPdmFilePropertiesFileNameWithoutExtension")]
        FileNameWithoutExtension,
        [Description("ResSwPdmFilePropertiesCurrentState")]
        CurrentState,
        [Description("ResSwPdmFilePropertiesVariable")]
        Variable,      
    }
}
