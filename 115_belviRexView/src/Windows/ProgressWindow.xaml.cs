namespace belviRex.View.Windows
{
    using System;
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно прогресса процесса
    /// </summary>
    public partial class ProgressWindow
    {
        /// <summary>
        /// Окно прогресса процесса
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
            // The button has IsCancel set, so Esc triggers the same cancel request as a click.
            CancelButton.Content = Language.GetCommonItem("cancel") + " (Esc)";
        }

        /// <summary>
        /// Запрошена отмена процесса
        /// </summary>
        public event EventHandler CancelRequested;

        /// <summary>
        /// Задать максимум основного прогресса
        /// </summary>
        public void SetPrimaryProgressMaximum(double value) => PrimaryProgress.Maximum = value;

        /// <summary>
        /// Задать значение основного прогресса
        /// </summary>
        public void SetPrimaryProgressValue(double value) => PrimaryProgress.Value = value;

        /// <summary>
        /// Задать текст основного прогресса
        /// </summary>
        public void SetPrimaryText(string value) => PrimaryText.Text = value;

        /// <summary>
        /// Задать максимум дополнительного прогресса
        /// </summary>
        public void SetSecondaryProgressMaximum(double value) => SecondaryProgress.Maximum = value;

        /// <summary>
        /// Задать значение дополнительного прогресса
        /// </summary>
        public void SetSecondaryProgressValue(double value) => SecondaryProgress.Value = value;

        /// <summary>
        /// Задать текст дополнительного прогресса
        /// </summary>
        public void SetSecondaryText(string value) => SecondaryText.Text = value;

        /// <summary>
        /// Показать состояние отмены
        /// </summary>
        public void ShowCancelling()
        {
            // Disabled so repeated clicks or Esc cannot raise CancelRequested again while
            // stopping.
            CancelButton.IsEnabled = false;
            CancelButton.Content = Language.GetItem("msg139");
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // No-op when nobody has subscribed.
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
