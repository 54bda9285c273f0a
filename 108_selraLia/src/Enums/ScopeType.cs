namespace selraLia.Enums
{
    /// <summary>
    /// Область действия
    /// </summary>
    public enum ScopeType
    {
        /// <summary>
        /// Выбранные элементы
        /// </summary>
        SelectedElement,

        /// <summary>
        /// Элементы на активном виде
        /// </summary>
        InActiveView,

        /// <summary>
        /// Элементы во всем проекте
        /// </summary>
        InProject
    }
}
