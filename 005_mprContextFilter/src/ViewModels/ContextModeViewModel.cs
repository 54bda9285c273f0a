using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace mprContextFilter.ViewModels
{
    /// <inheritdoc />
    /// <summary>
    /// Filter parameters view model in context mode
    /// </summary>
    public class ContextModeViewModel : FilterViewModel
    {
        /// <summary>
        /// Close filter command (hide control)
        /// </summary>
        public ICommand CloseFilterCommand
        {
            get
            {
                // Hides the panel by clearing IsShowed; the filter state itself is left as it is,
                // so showing it again restores it.
                return new RelayCommand(() =>
                {
                    IsShowed = false;
                });
            }
        }
    }
}
