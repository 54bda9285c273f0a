namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Время жизни лог файла
    /// </summary>
    public enum LogFileLifetime
    {
        /// <summary>В течение сеанса: файл очищается при создании сервиса</summary>
        Session,

        /// <summary>Дневной файл: хранится заданное количество дней</summary>
        Daily,

        /// <summary>Дневной файл (то же, что <see cref="Daily"/>)</summary>
        OneDay = Daily,

        /// <summary>Файл не удаляется по времени</summary>
        Forever,

        /// <summary>Новый файл каждый сеанс (имя с датой и временем); хранится заданное количество последних файлов</summary>
        LifetimeFilesCount
    }
}
