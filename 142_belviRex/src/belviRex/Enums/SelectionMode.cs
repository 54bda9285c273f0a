namespace belviRex.Enums
{
    /// <summary>
    /// Режим работы с выбором
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Выбранные элементы
        /// </summary>
        Pick,

        /// <summary>
        /// Элементы текущего вида
        /// </summary>
        View,

        /// <summary>
        /// Элементы документа
        /// </summary>
        Document,

        /// <summary>
        /// Элементы выбранных видов
        /// </summary>
        SelectedViews
    }
}
