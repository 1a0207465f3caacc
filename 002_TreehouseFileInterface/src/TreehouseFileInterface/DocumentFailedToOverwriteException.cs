/*
 * A distinct exception type with only a message, so overwrite failures can be caught separately.
 */
using System;

namespace TreehouseFileInterface
{
	public class DocumentFailedToOverwriteException : System.Exception
	{
		public DocumentFailedToOverwriteException(string message) : base(message)
		{
		}
	}
}
