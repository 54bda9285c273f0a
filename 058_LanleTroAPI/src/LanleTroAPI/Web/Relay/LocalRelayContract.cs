using System.Diagnostics;

namespace ModPlusAPI.Web.Relay
{
    /// <summary>
    /// Общие описания протокола локального релея между приложениями LanleTro и модулем автообновления
    /// </summary>
    public static class LocalRelayContract
    {
        /// <summary>
        /// Версия протокола взаимодействия
        /// </summary>
        public const int ProtocolVersion = 2;

        /// <summary>
        /// The pipe name is this prefix plus the session id, for example session 2 gives
        /// "LanleTro.Relay.2". The server side must build the name the same way.
        /// </summary>
        private const string PipeNamePrefix = "LanleTro.Relay.";

        // Идентификатор сессии кэшируется - в одной сессии он не меняется
        private static int _sessionId = -1;

        /// <summary>
        /// Имя именованного канала релея в текущей сессии Windows<br/>
        /// Имя содержит идентификатор сессии, поэтому у каждой сессии на одном ПК свой канал
        /// </summary>
        public static string GetPipeName() => PipeNamePrefix + GetSessionId();

        /// <summary>
        /// -1 means the id has not been read yet. There is no lock, but concurrent callers compute
        /// and store the same value.
        /// </summary>
        private static int GetSessionId()
        {
            if (_sessionId >= 0)
                return _sessionId;

            try
            {
                using (Process current = Process.GetCurrentProcess())
                {
                    _sessionId = current.SessionId;
                }
            }
            catch
            {
                // If the process information cannot be read, session 0 is assumed, and the pipe
                // name is built from it.
                _sessionId = 0;
            }

            return _sessionId;
        }
    }
}
