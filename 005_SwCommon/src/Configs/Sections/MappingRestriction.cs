/*
 * Holder pairing a direction restriction with a variable name; the parameterless constructor
 * leaves both at their defaults so the object can be filled through its setters.
 */
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class MappingRestriction
    {        
        public MappingDirectionRestiction Restriction
        {
            get;
            set;
        }
        public string Variable
        {
            get;
            set;
        }

        public MappingRestriction()
        {
        }
        public MappingRestriction(MappingDirectionRestiction restriction, string variable)
        {
            Restriction = restriction;
            Variable = variable;
        }
    }
}
