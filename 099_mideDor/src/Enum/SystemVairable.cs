// ReSharper disable InconsistentNaming
namespace mideDor.Enum
{
    /// <summary>
    /// Системные атрибуты маски имени файла листа (в маске пишутся как %Имя%)
    /// </summary>
    public enum SystemVairable
    {
        /// <summary>
        /// Имя документа
        /// </summary>
        DocName,

        /// <summary>
        /// Имя группы листа
        /// </summary>
        ParentGroup,

        /// <summary>
        /// Имя пользователя
        /// </summary>
        UserName,

        /// <summary>
        /// Год
        /// </summary>
        yyyy,

        /// <summary>
        /// Месяц
        /// </summary>
        MM,

        /// <summary>
        /// День
        /// </summary>
        dd,

        /// <summary>
        /// Часы
        /// </summary>
        HH,

        /// <summary>
        /// Минуты
        /// </summary>
        mm,

        /// <summary>
        /// Секунды
        /// </summary>
        ss
    }

    /// <summary>
    /// Системные атрибуты маски имени объединенного файла (в маске пишутся как %Имя%)
    /// </summary>
    public enum MergedFileSystemVairable
    {
        /// <summary>
        /// Имя документа
        /// </summary>
        DocName,

        /// <summary>
        /// Имя пользователя
        /// </summary>
        UserName,

        /// <summary>
        /// Год
        /// </summary>
        yyyy,

        /// <summary>
        /// Месяц
        /// </summary>
        MM,

        /// <summary>
        /// День
        /// </summary>
        dd,

        /// <summary>
        /// Часы
        /// </summary>
        HH,

        /// <summary>
        /// Минуты
        /// </summary>
        mm,

        /// <summary>
        /// Секунды
        /// </summary>
        ss
    }
}
