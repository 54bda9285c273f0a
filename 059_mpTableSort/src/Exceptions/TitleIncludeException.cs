using System;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Exceptions
{
    /// <summary>
    /// Exception when trying to use a table header
    /// </summary>
    public class TitleIncludeException : Exception
    {
        /// <summary>
        /// Holds the message for Show, used when an operation touches the table header.
        /// </summary>
        private readonly string _exceptionMessage;
        
        /// <summary>
        /// Exception when trying to use a table header
        /// </summary>
        /// <param name="message"></param>
        public TitleIncludeException(string message) : base(message)
        {
            _exceptionMessage = message;
        }

        /// <summary>
        /// Showing a message box with exception message
        /// </summary>
        public void Show()
        {
            MessageBox.Show(_exceptionMessage);
        }
    }
}
