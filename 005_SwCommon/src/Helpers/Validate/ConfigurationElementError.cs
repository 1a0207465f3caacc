/*
 * A validation result type fixed to BasicConfigElement, adding no members.
 */
using SW.Common.Configs.Elements;
using SW.Common.Interfaces;

namespace SW.Common.Helpers.Validate
{
    public class ConfigurationElementError : ValidateResultGeneric<BasicConfigElement>
    {
    }
}
