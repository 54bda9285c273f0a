// Stand-in of ModPlusStyle: the add-ins' window, a plain WPF window with the overlay calls they use.
namespace ModPlusStyle.Controls
{
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Окно ModPlus
    /// </summary>
    public class ModPlusWindow : Window
    {
        /// <summary>
        /// Is the overlay shown (the window is dimmed while a dialog over it is open)
        /// </summary>
        public bool IsOverlayVisible { get; private set; }

        /// <summary>
        /// Shows the overlay: the window stops taking input until <see cref="HideOverlayAsync"/>
        /// </summary>
        public Task ShowOverlayAsync()
        {
            IsOverlayVisible = true;
            IsEnabled = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hides the overlay
        /// </summary>
        public Task HideOverlayAsync()
        {
            IsOverlayVisible = false;
            IsEnabled = true;
            return Task.CompletedTask;
        }
    }
}
