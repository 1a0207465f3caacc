/*
 * A distinct exception type with only a message, so an outdated running version can be caught
 * separately.
 */
using System;

namespace TreehouseFileInterface
{
	public class OldSolidworksVersionRunningException : System.Exception
	{
		public OldSolidworksVersionRunningException(string message) : base(message)
		{
		}
	}
}
