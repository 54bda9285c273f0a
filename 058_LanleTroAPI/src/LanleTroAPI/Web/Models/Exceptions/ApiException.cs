namespace ModPlusAPI.Web.Models.Exceptions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Исключение API
    /// </summary>
    public class ApiException
    {
        /// <summary>
        /// Код
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// StackTrace
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Target
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Detail
        /// </summary>
        /// <remarks>Поле сериализации json. Поэтому <see cref="IEnumerable{T}"/></remarks>
        public IEnumerable<Exception> Details { get; set; }

        /// <summary>
        /// Inner exception
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }

    /// <summary>
    /// Inner exception
    /// </summary>
    public class ApiInnerException
    {
        /// <summary>
        /// Код
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// StackTrace
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Inner exception
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }
}
