// Stand-in of ModPlusStyle: drives an open progress dialog (title, message, progress bar) until it is closed.
namespace ModPlusStyle.Controls.Dialogs
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Управление диалогом прогресса
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window _host;
        private readonly TextBlock _title;
        private readonly TextBlock _message;
        private readonly ProgressBar _progressBar;

        internal ProgressDialogController(Window host, TextBlock title, TextBlock message, ProgressBar progressBar)
        {
            _host = host;
            _title = title;
            _message = message;
            _progressBar = progressBar;
            _host.Closed += (_, _) => IsOpen = false;
        }

        /// <summary>
        /// Минимальное значение прогресса
        /// </summary>
        public double Minimum
        {
            get => _progressBar.Minimum;
            set => _progressBar.Minimum = value;
        }

        /// <summary>
        /// Максимальное значение прогресса
        /// </summary>
        public double Maximum
        {
            get => _progressBar.Maximum;
            set => _progressBar.Maximum = value;
        }

        /// <summary>
        /// Открыт ли диалог
        /// </summary>
        public bool IsOpen { get; private set; } = true;

        /// <summary>
        /// Установить заголовок
        /// </summary>
        public void SetTitle(string title)
        {
            _host.Title = title;
            _title.Text = title;
        }

        /// <summary>
        /// Установить сообщение
        /// </summary>
        public void SetMessage(string message) => _message.Text = message;

        /// <summary>
        /// Установить значение прогресса
        /// </summary>
        public void SetProgress(double value)
        {
            _progressBar.IsIndeterminate = false;
            _progressBar.Value = value;
        }

        /// <summary>
        /// Прогресс без значения
        /// </summary>
        public void SetIndeterminate() => _progressBar.IsIndeterminate = true;

        /// <summary>
        /// Закрыть диалог
        /// </summary>
        public Task CloseAsync()
        {
            if (IsOpen)
                _host.Close();

            return Task.CompletedTask;
        }
    }
}
