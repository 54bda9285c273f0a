/*
 * Exception that carries only a message and no inner exception.
 */
using System;

namespace mideDor.Model.Errors
{
    public class ExportException : Exception
    {
        public ExportException(string message) : base(message)
        {
        }
    }
}
