namespace ModPlusAPI.Exceptions
{
    /// <summary>
    /// Исключение, вызванное действиями пользователя
    /// </summary>
    public class UserException : LanleTroException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="hideStackTrace">Скрывать ли шаблон сообщения об ошибке со стеком</param>
        /// <param name="sendToLog">Передавать ли данные об ошибке в вед.Яндекс - по умолчанию нет</param>
        public UserException(string message, bool hideStackTrace = true, bool sendToLog = false)
            : base(message, hideStackTrace, sendToLog)
        {
        }
    }
}
