/*
 * Subtype of IntegrationException that adds only its own type for catching; both constructors pass
 * the resource key and arguments straight to the base.
 */
using SW.Common.Helpers;
using System;

namespace SW.Common.Exceptions
{
    public class SyncPartsRequiredException : IntegrationException
    {
        public SyncPartsRequiredException(string messageResource, params object[] args)
            : base(messageResource, args)
        { }
        public SyncPartsRequiredException(string messageResource, Exception innerException, params object[] args)
            : base(messageResource, innerException, args)
        { }
    }
}
