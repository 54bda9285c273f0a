namespace belviRex.Enums
{
    /// <summary>
    /// Состояние палитры
    /// </summary>
    public enum PaletteState
    {
        /// <summary>
        /// Готова к работе
        /// </summary>
        Ready,

        /// <summary>
        /// Открыто окно плагина
        /// </summary>
        MainWindowOpened,

        /// <summary>
        /// Не выбран источник конфигураций
        /// </summary>
        SourceNotSelected,

        /// <summary>
        /// Источник конфигураций изменился
        /// </summary>
        SourceChanged,

        /// <summary>
        /// Источник конфигураций недоступен
        /// </summary>
        SourceUnavailable,

        /// <summary>
        /// Нет конфигурации
        /// </summary>
        NoConfiguration,

        /// <summary>
        /// Нет стратегий
        /// </summary>
        NoStrategies,

        /// <summary>
        /// Открыт документ семейства
        /// </summary>
        FamilyDocument,

        /// <summary>
        /// Нет открытого документа
        /// </summary>
        NoDocument
    }
}
