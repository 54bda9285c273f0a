// Stand-in of ModPlusStyle: the texts and look of a dialog.
namespace ModPlusStyle.Controls.Dialogs
{
    /// <summary>
    /// Настройки диалога
    /// </summary>
    public class MetroDialogSettings
    {
        /// <summary>
        /// Текст кнопки "ОК"
        /// </summary>
        public string AffirmativeButtonText { get; set; } = "OK";

        /// <summary>
        /// Текст кнопки "Отмена"
        /// </summary>
        public string NegativeButtonText { get; set; } = "Cancel";

        /// <summary>
        /// Начальный текст поля ввода
        /// </summary>
        public string DefaultText { get; set; } = string.Empty;

        /// <summary>
        /// Размер шрифта заголовка
        /// </summary>
        public double DialogTitleFontSize { get; set; } = double.NaN;

        /// <summary>
        /// Растянуть диалог на всю высоту окна
        /// </summary>
        public bool FullHeight { get; set; }

        /// <summary>
        /// Анимация при показе
        /// </summary>
        public bool AnimateShow { get; set; } = true;

        /// <summary>
        /// Анимация при скрытии
        /// </summary>
        public bool AnimateHide { get; set; } = true;
    }
}
