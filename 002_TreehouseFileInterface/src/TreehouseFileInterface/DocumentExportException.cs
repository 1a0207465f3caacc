/*
 * A distinct exception type with only a message, so export failures can be caught separately.
 */
using System;

namespace TreehouseFileInterface
{
	public class DocumentExportException : System.Exception
	{
		public DocumentExportException(string message) : base(message)
		{
		}
	}
}
