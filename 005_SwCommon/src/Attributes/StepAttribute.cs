/*
 * Attribute that pairs a resource key with a flag saying whether cancellation is allowed, which
 * defaults to true.
 */
using System;

namespace SW.Common.Attributes
{
    public class StepAttribute : System.Attribute
    {
        public string ResourceKey { get; set; }
        public bool CancellationAllowed { get; set; }
        public StepAttribute(string key, bool isCancellationEnabled = true)
        {
            ResourceKey = key;
            CancellationAllowed = isCancellationEnabled;
        }
    }
}
