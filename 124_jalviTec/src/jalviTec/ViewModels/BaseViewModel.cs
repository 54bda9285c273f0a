/*
 * Holds UI state that view models share: the progress bar's maximum, an enabled flag and a popup
 * flag, each raising a property change notification. It also resets the progress display through
 * the owning main window. ProgressMaximum and IsEnabled notify on every assignment.
 * SavedPopupIsOpen notifies only when its value actually changes.
 */
using System.Windows.Threading;
using ModPlusAPI.Mvvm;

namespace jalviTec.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Assigned once in the constructor and used only by ClearProgressBar to reset the window's
        /// progress text and value.
        /// </summary>
        private readonly jalviTec.Views.MainWindow _parentWindow;
        private bool _savedPopupIsOpen;
        /// <summary>
        /// Starts at 1, and ClearProgressBar sets it back to 1.
        /// </summary>
        private double _progressMaximum = 1;
        private bool _isEnabled = true;

        public BaseViewModel(jalviTec.Views.MainWindow parentWindow)
        {
            _parentWindow = parentWindow;
        }

        /// <summary>Максимум на прогресс-баре ((чаще всего - количество элементов)</summary>
        public double ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                _progressMaximum = value;
                OnPropertyChanged(nameof(ProgressMaximum));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>Признак, того, что был всплывший лейбл о успешности выполнения (Оформление)</summary>
        public bool SavedPopupIsOpen
        {
            get => _savedPopupIsOpen;
            set
            {
                // Assigning the current value again raises no notification.
                if (_savedPopupIsOpen == value) return;
                _savedPopupIsOpen = value;
                OnPropertyChanged(nameof(SavedPopupIsOpen));
            }
        }

        /// <summary>
        /// Clear progress bar
        /// </summary>
        public void ClearProgressBar()
        {
            // Goes through the property setter so bound controls are notified of the reset
            // maximum.
            ProgressMaximum = 1;
            // Both window calls use Render priority.
            _parentWindow.SetProgressText(string.Empty, DispatcherPriority.Render);
            _parentWindow.SetProgressValue(0, DispatcherPriority.Render);
        }
    }
}
