namespace CyraVelDto.Relay
{
    /// <summary>
    /// Заголовок запроса к локальному релею модуля автообновления
    /// </summary>
    public class RelayRequestHeader
    {
        /// <summary>Версия протокола</summary>
        public int Version { get; set; }

        /// <summary>Проверочный запрос (без операции)</summary>
        public bool IsPing { get; set; }

        /// <summary>Полное имя операции</summary>
        public string Operation { get; set; }

        /// <summary>Относительный адрес запроса с параметрами</summary>
        public string RelativeUrl { get; set; }

        /// <summary>За заголовком следует тело запроса</summary>
        public bool HasBody { get; set; }
    }

    /// <summary>
    /// Заголовок ответа локального релея
    /// </summary>
    public class RelayResponseHeader
    {
        /// <summary>Версия протокола</summary>
        public int Version { get; set; }

        /// <summary>Код статуса HTTP ответа сервиса</summary>
        public int StatusCode { get; set; }

        /// <summary>Тип содержимого ответа</summary>
        public string ContentType { get; set; }

        /// <summary>Ошибка релея, если запрос не выполнен</summary>
        public string Error { get; set; }

        /// <summary>У ответа есть тело</summary>
        public bool HasBody { get; set; }
    }
}
