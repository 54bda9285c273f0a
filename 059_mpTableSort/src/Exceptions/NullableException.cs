using System;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Exceptions
{
    /// <summary>
    /// Unhandled null reference exception
    /// </summary>
    public class NullableException : NullReferenceException
    {
        /// <summary>
        /// Holds the message for Show so it can be displayed as a message box.
        /// </summary>
        private readonly string _exceptionMessage;
        
        /// <summary>
        /// Unhandled null reference exception
        /// </summary>
        /// <param name="message"></param>
        public NullableException(string message) : base(message)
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
