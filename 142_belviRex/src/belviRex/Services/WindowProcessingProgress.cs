/*
 * Shows processing progress in a ProgressWindow and pumps the window's dispatcher queue after each
 * visible update, so the window keeps redrawing and accepting clicks while the work runs.
 * Cancellation is cooperative: the window's cancel event only sets a flag, and the work notices it
 * at its next ThrowIfCancellationRequested call. Begin shows the window first, and Dispose closes
 * it.
 */
namespace belviRex.Services
{
    using System;
    using System.Windows.Threading;
    using View.Windows;

    /// <summary>
    /// Ход обработки в окне прогресса; окно закрывается при освобождении
    /// </summary>
    internal sealed class WindowProcessingProgress : IProcessingProgress, IDisposable
    {
        private readonly ProgressWindow _window = new ProgressWindow();
        /// <summary>
        /// This flag is set only by the window's cancel event and is never reset, so once it is set
        /// every later ThrowIfCancellationRequested throws.
        /// </summary>
        private bool _cancelRequested;

        /// <summary>
        /// Ход обработки в окне прогресса
        /// </summary>
        public WindowProcessingProgress()
        {
            _window.CancelRequested += (_, _) =>
            {
                _cancelRequested = true;
                _window.ShowCancelling();
            };
        }

        /// <inheritdoc />
        public void Begin()
        {
            _window.Show();
            // Refresh invokes an empty action at Background priority, which returns only after
            // queued work of higher priority, such as input and rendering, has run. The setters
            // that skip Refresh show their change at the next one.
            Refresh();
        }

        /// <inheritdoc />
        public void SetPrimaryProgressMaximum(double value) => _window.SetPrimaryProgressMaximum(value);

        /// <inheritdoc />
        public void SetPrimaryProgressValue(double value)
        {
            _window.SetPrimaryProgressValue(value);
            Refresh();
        }

        /// <inheritdoc />
        public void SetPrimaryText(string value)
        {
            _window.SetPrimaryText(value);
            Refresh();
        }

        /// <inheritdoc />
        public void SetSecondaryProgressMaximum(double value) => _window.SetSecondaryProgressMaximum(value);

        /// <inheritdoc />
        public void SetSecondaryProgressValue(double value)
        {
            _window.SetSecondaryProgressValue(value);
            Refresh();
        }

        /// <inheritdoc />
        public void SetSecondaryText(string value) => _window.SetSecondaryText(value);

        /// <inheritdoc />
        public void ThrowIfCancellationRequested()
        {
            // Pumping first lets a pending cancel click reach the handler before the flag is
            // checked.
            Refresh();
            if (_cancelRequested)
                throw new OperationCanceledException();
        }

        /// <inheritdoc />
        public void Dispose() => _window.Close();

        /// <summary>
        /// Дает окну обработать ввод и перерисоваться во время обработки
        /// </summary>
        private void Refresh() =>
            _window.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
    }
}
