/*
 * Rebuilds a server error description as a throwable exception. Message, stack trace and optional
 * status code are copied in, and the nested InnerError chain becomes a matching chain of
 * ClientException objects.
 */
namespace ModPlusAPI.Web.Models.Exceptions
{
    using System;

    /// <inheritdoc />
    /// <summary>
    /// Escape for api exception
    /// </summary>
    [Serializable]
    public class ClientException : Exception
    {
        /// <summary>
        /// Client exception
        /// </summary>
        /// <param name="exception">Api exception class</param>
        /// <param name="statusCode">Http response status code</param>
        public ClientException(ApiException exception, string statusCode = null)
        {
            // StackTrace is overridden to return this stored server trace instead of the local
            // one. Code, Target and Details are not carried over.
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            StatusCode = statusCode;
            // Each nested InnerError becomes one more ClientException, recursing until InnerError
            // is null. The chain is exposed through the new InnerException property. Read through
            // the base Exception type, InnerException stays null, because these constructors never
            // set the base one.
            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Client exception
        /// </summary>
        /// <param name="exception">Api exception class</param>
        public ClientException(ApiInnerException exception)
        {
            // Inner levels only copy message and stack trace; their StatusCode stays null.
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Client exception
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="statusCode">Http response status code</param>
        public ClientException(string message, string statusCode)
        {
            // For errors without a structured body, StackTrace and InnerException stay null.
            Message = message;
            StatusCode = statusCode;
        }

        /// <inheritdoc />
        public override string Message { get; }

        /// <inheritdoc />
        public override string StackTrace { get; }

        /// <summary>
        /// Http response status code
        /// </summary>
        public string StatusCode { get; }

        /// <summary>
        /// Inner exception
        /// </summary>
        public new ClientException InnerException { get; }
    }
}
