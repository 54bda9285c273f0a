using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Exception data
    /// </summary>
    public class ExceptionDto
    {
        /// <summary>
        /// Exception string = exception.ToString()
        /// </summary>
        public string ExceptionString { get; set; }

        /// <summary>
        /// Exception message
        /// </summary>
        public string Message { get; set; }
    }
}
