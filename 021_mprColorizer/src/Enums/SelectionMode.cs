namespace mprColorizer.Enums
{
    /// <summary>
    /// Виды, на которых работает плагин
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Текущий вид
        /// </summary>
        CurrentView,

        /// <summary>
        /// Выбранные виды
        /// </summary>
        SelectedViews
    }
}
