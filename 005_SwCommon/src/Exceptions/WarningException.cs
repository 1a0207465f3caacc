/*
 * IntegrationException subtype with the same constructor shapes as ConfigException; without
 * arguments, the message is tried as a resource key first.
 */
using SW.Common.Helpers;
using System;

namespace SW.Common.Exceptions
{
    public class WarningException : IntegrationException
    {
       public WarningException(string message) : base(message, new object[0])
        {
        }
        public WarningException(string message, Exception inner) : base(message, inner, new object[0])
        {
        }
        public WarningException(string message, Exception inner, params object[] args) : base(message, inner, args)
        {
        }
    }
}
