/*
 * Adds the loaded and closed commands for the window form of the filter view model. Both run their
 * bodies through SafeExecute.
 */
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace mprContextFilter.ViewModels
{
    /// <inheritdoc />
    public class WindowModeViewModel : FilterViewModel
    {
        /// <inheritdoc />
        public ICommand LoadedCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                App.Hide();
                IsShowed = true;
                OnVisibilityChanged(true);
            }));

        /// <inheritdoc />
        public ICommand ClosedCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Marks the window as not shown before Dispose runs. Afterwards, ReclameBox is shown
            // when Registration reports the function as not bought.
            IsShowed = false;
            Dispose();

            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                ReclameBox.Show();
        }));
    }
}
