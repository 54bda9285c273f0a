// Stand-in of ModPlusStyle: the button that closed a message dialog.
namespace ModPlusStyle.Controls.Dialogs
{
    /// <summary>
    /// Результат диалога
    /// </summary>
    public enum MessageDialogResult
    {
        /// <summary>
        /// Диалог закрыт без выбора кнопки
        /// </summary>
        Canceled,

        /// <summary>
        /// Нажата кнопка "Отмена"
        /// </summary>
        Negative,

        /// <summary>
        /// Нажата кнопка "ОК"
        /// </summary>
        Affirmative
    }
}
