/*
 * Config-specific IntegrationException. The shorter constructors pass an empty argument array, so
 * the message is tried as a resource key and kept as written when no resource matches.
 */
using SW.Common.Helpers;
using System;

namespace SW.Common.Exceptions
{
    public class ConfigException : IntegrationException
    {
        public ConfigException(string message) : base(message, new object[0])
        {
        }
        public ConfigException(string message, Exception inner) : base(message, inner, new object[0])
        {
        }
        public ConfigException(string message, Exception inner, params object[] args) : base(message, inner, args)
        {

        }
    }
}
