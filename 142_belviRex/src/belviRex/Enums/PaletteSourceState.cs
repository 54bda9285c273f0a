namespace belviRex.Enums
{
    /// <summary>
    /// Состояние источника конфигураций палитры
    /// </summary>
    public enum PaletteSourceState
    {
        /// <summary>
        /// Прочитан
        /// </summary>
        Ok,

        /// <summary>
        /// Не выбран
        /// </summary>
        NotSelected,

        /// <summary>
        /// Изменился после чтения
        /// </summary>
        Changed,

        /// <summary>
        /// Недоступен
        /// </summary>
        Unavailable,

        /// <summary>
        /// Нет конфигурации
        /// </summary>
        NoConfiguration
    }
}
