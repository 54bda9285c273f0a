// Stand-in of ModPlusStyle: which buttons a message dialog has.
namespace ModPlusStyle.Controls.Dialogs
{
    /// <summary>
    /// Набор кнопок диалога
    /// </summary>
    public enum MessageDialogStyle
    {
        /// <summary>
        /// Только кнопка "ОК"
        /// </summary>
        Affirmative,

        /// <summary>
        /// Кнопки "ОК" и "Отмена"
        /// </summary>
        AffirmativeAndNegative
    }
}
