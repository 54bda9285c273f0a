namespace miveNix.View.Windows
{
    using System.Windows;

    /// <summary>
    /// Окно обработки ошибок Revit: пользователь отмечает ошибки, которые нужно исправить
    /// </summary>
    public partial class FailureProcessingWindow
    {
        /// <summary>Initializes a new instance of the <see cref="FailureProcessingWindow" /> class.</summary>
        public FailureProcessingWindow()
        {
            InitializeComponent();
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
