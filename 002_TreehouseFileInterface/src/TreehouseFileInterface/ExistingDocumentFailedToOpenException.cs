/*
 * A distinct exception type with only a message, so failures to open an existing document can be
 * caught separately.
 */
using System;

namespace TreehouseFileInterface
{
	public class ExistingDocumentFailedToOpenException : System.Exception
	{
		public ExistingDocumentFailedToOpenException(string message) : base(message)
		{
		}
	}
}
