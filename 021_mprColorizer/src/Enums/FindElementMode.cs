namespace mprColorizer.Enums
{
    /// <summary>
    /// Где искать элементы для чтения значений параметра
    /// </summary>
    public enum FindElementMode
    {
        /// <summary>
        /// На текущем виде
        /// </summary>
        InCurrentView,

        /// <summary>
        /// В модели
        /// </summary>
        InModel,

        /// <summary>
        /// В модели и связанных файлах
        /// </summary>
        InModelAndLinkFiles
    }
}
