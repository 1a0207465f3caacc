/*
 * Defines the exception type raised when importing a document fails.
 */
using System;

namespace TreehouseFileInterface
{
    public class DocumentImportException : Exception
    {
        public DocumentImportException(string message) : base(message) {

        }
    }
}
