// Stand-in of ModPlusStyle: a dialog shown over a window; here its content is shown in a plain owned window.
namespace ModPlusStyle.Controls.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Базовый класс диалога
    /// </summary>
    public abstract class BaseMetroDialog : ContentControl
    {
        protected BaseMetroDialog()
        {
        }

        /// <param name="owningWindow">Окно, в котором показывается диалог</param>
        protected BaseMetroDialog(ModPlusWindow owningWindow)
        {
            OwningWindow = owningWindow;
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(BaseMetroDialog), new PropertyMetadata(default(string)));

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Окно, в котором показывается диалог
        /// </summary>
        public ModPlusWindow OwningWindow { get; internal set; }

        /// <summary>
        /// Настройки диалога
        /// </summary>
        public MetroDialogSettings DialogSettings { get; internal set; } = new MetroDialogSettings();

        /// <summary>
        /// The window that shows this dialog while it is open
        /// </summary>
        internal Window Host { get; set; }
    }
}
