/*
 * Base exception whose message comes from a resource key. With arguments, the resource is looked
 * up together with them; without arguments, the key's resource text is used, or the key itself
 * when the lookup returns null. AdditionalData and AdditionalAction are public slots for callers
 * to attach context.
 */
using SW.Common.Helpers;
using SW.Common.Logger;
using System;

namespace SW.Common.Exceptions
{
    public class IntegrationException : Exception
    {
        public object AdditionalData;
        public Action AdditionalAction;

        public IntegrationException(string messageResource, params object[] args) : base(getFormattedMessage(messageResource, args))
        {
        }

        public IntegrationException(string messageResource, Exception innerException , params object[] args) : base(getFormattedMessage(messageResource, args), innerException)
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        private static string getFormattedMessage(string messageResource, params object[] args)
        {
            var message = "";
            if (args.Length > 0)
            {
                message = ResourceHelper.GetResourceString(messageResource, args);
            }
            else
            {
                message = ResourceHelper.GetResourceString(messageResource);
                if (message == null)
                {
                    message = messageResource;
                }
            }
            return message;
        }
    }            
}
