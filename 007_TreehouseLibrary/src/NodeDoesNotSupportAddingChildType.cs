/*
 * Defines the exceptions for a rejected node addition: a base type built on
 * InvalidOperationException and two subtypes, one for an unsupported child type and one for an
 * addition that would form a cycle. Each type offers the usual set of exception constructors, so a
 * caller can catch the base type for any add failure or a subtype for one cause.
 */
using System;
using System.Runtime.Serialization;

namespace TreehouseLibrary
{
    /// <summary>
    /// Deriving from InvalidOperationException means handlers that catch that type also catch every
    /// add failure below.
    /// </summary>
    public class NodeAddException : InvalidOperationException
    {
        public NodeAddException()
        {
        }

        public NodeAddException(string message) : base(message)
        {
        }

        protected NodeAddException(SerializationInfo info, StreamingContext context)
        {
        }

        public NodeAddException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class NodeDoesNotSupportAddingChildType : NodeAddException
    {
        public NodeDoesNotSupportAddingChildType()
        {
        }

        public NodeDoesNotSupportAddingChildType(string message) : base(message)
        {
        }

        protected NodeDoesNotSupportAddingChildType(SerializationInfo info, StreamingContext context)
        {
        }

        public NodeDoesNotSupportAddingChildType(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Shares the base with NodeDoesNotSupportAddingChildType, so one catch of NodeAddException
    /// handles both cases.
    /// </summary>
    public class NodeAddWouldCreateCycle : NodeAddException
    {
        public NodeAddWouldCreateCycle()
        { }

        public NodeAddWouldCreateCycle(string message) : base(message)
        {
        }

        protected NodeAddWouldCreateCycle(SerializationInfo info, StreamingContext context)
        {
        }

        public NodeAddWouldCreateCycle(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
