/*
 * Exception that carries only a message and no inner exception.
 */
using System;

namespace mideDor.Model.Errors
{
    public class SettingsException : Exception
    {
        public SettingsException(string message) : base(message)
        {
        }
    }
}
