namespace elraBex.Utils
{
    /// <summary>
    /// Имя и значения метки вида армирования, которую плагин записывает в созданные стержни (по ней находится
    /// армирование того же вида для удаления)
    /// </summary>
    public static class ExtStorageNames
    {
        /// <summary>
        /// Имя метки
        /// </summary>
        public static string ExtParameterName = "ModPlus_ReinforcementType";

        /// <summary>
        /// Продольная рабочая арматура балки
        /// </summary>
        public static string BeamWorkingRebar = "BeamWorkingRebar";

        /// <summary>
        /// Поперечная арматура балки
        /// </summary>
        public static string BeamTransverseRebar = "BeamTransverseRebar";
    }
}
