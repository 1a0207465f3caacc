/*
 * Plain exception outside the IntegrationException family, so its message is taken as given with
 * no resource lookup.
 */
using SW.Common.Helpers;
using System;

namespace SW.Common.Exceptions
{
    public class UserAbortedException : Exception
    {
        public UserAbortedException():base()
        {
        }
        public UserAbortedException(string message):base(message)
        {
        }
        public UserAbortedException(string message, Exception inner):base(message, inner)
        {
        }
    }
}
