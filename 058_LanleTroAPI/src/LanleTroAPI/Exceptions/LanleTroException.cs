namespace ModPlusAPI.Exceptions
{
    using System;

    /// <summary>
    /// Class LanleTroException. Ошибка плагина с настройкой отображения сообщения в историю ошибок
    /// </summary>
    public class LanleTroException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LanleTroException"/> class.
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        /// <param name="hideStackTrace">Скрыть путь в сообщении об ошибке</param>
        /// <param name="sendToLog">Передавать ли данные об ошибке в вед.Яндекс - по умолчанию нет</param>
        public LanleTroException(string message, bool hideStackTrace, bool sendToLog)
            : base(message)
        {
            // Both flags are fixed here and read-only. UserException passes hideStackTrace true
            // and sendToLog false unless the caller overrides them.
            HideStackTrace = hideStackTrace;
            SendToLog = sendToLog;
        }

        /// <summary>
        /// Скрывать путь до места в коде, из которого сгенерировано исключение в истории ошибок
        /// </summary>
        public bool HideStackTrace { get; }

        /// <summary>
        /// Отправлять параметры ошибки в лог
        /// </summary>
        public bool SendToLog { get; }
    }
}
