namespace mprCopyParameterValues.Abstractions
{
    /// <summary>
    /// Надо для тестирования диалога
    /// </summary>
    public interface IHideableDialog
    {
        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <returns>
        /// A <see cref="System.Nullable"/> value of type <see cref="bool"/> that specifies whether the activity was accepted
        /// (true) or canceled (false). The return value is the value of the <see cref="System.Windows.Window.DialogResult"/> property before a window closes.
        /// </returns>
        bool? ShowDialog();

        /// <summary>
        /// Скрыть диалог
        /// </summary>
        void Hide();
    }
}
