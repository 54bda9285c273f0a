/*
 * Runs the configurator's main window. The constructor makes MainViewModel the DataContext and
 * forwards the window's load, closing and closed events to it. InvokeWithIndeterminateProgress
 * shows a progress bar and an overlay while a task runs.
 */
namespace mpConfig
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusStyle.Controls;
    using ViewModels;

    /// <summary>
    /// Главное окно конфигуратора: его данные и команды - у <see cref="MainViewModel"/>
    /// </summary>
    public partial class MainWindow : ModPlusWindow
    {
        private readonly MainViewModel _mainViewModel;

        public MainWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("Configurator", "title1");
            // Created after InitializeComponent, so named controls such as Tabs already exist when
            // the view model receives the window.
            _mainViewModel = new MainViewModel(this);
            DataContext = _mainViewModel;
            _mainViewModel.PropertyChanged += (_, e) =>
            {
                // the menu of the product chosen last time is shown once the plug-ins it names are loaded
                if (e.PropertyName != nameof(MainViewModel.FunctionsLoaded) || !_mainViewModel.FunctionsLoaded)
                    return;
                var products = _mainViewModel.AutodeskProductsForMenu;
                // A saved value that parses and is in the list is used, for example Revit.
                // Otherwise the first product is chosen. The cast to a nullable type makes an
                // empty list give null instead of the enum's default member.
                _mainViewModel.AutodeskProductForMenu =
                    Enum.TryParse<SupportedProduct>(RegistryUtils.GetValue("AutodeskProductForMenu"), out var product) && products.Contains(product)
                        ? product
                        : products.Cast<SupportedProduct?>().FirstOrDefault();
            };
            // The window stays open whenever OnClosing returns true.
            Closing += (_, e) => e.Cancel = _mainViewModel.OnClosing();
            Closed += (_, _) =>
            {
                // Cancelling the shared token before OnClosed tells work still running on it to
                // stop.
                _mainViewModel.AppCancellationTokenSource.Cancel();
                _mainViewModel.OnClosed();
            };
        }

        /// <summary>
        /// Выполнить задачу, показывая полосу неопределенного хода и блокируя окно
        /// </summary>
        /// <param name="task">Задача</param>
        public async Task InvokeWithIndeterminateProgress(Task task)
        {
            // The finally block hides the bar and the overlay even when the task throws. The
            // exception still reaches the caller.
            IndeterminateProgress.Visibility = Visibility.Visible;
            await this.ShowOverlayAsync();
            try
            {
                await task;
            }
            finally
            {
                IndeterminateProgress.Visibility = Visibility.Collapsed;
                await this.HideOverlayAsync();
            }
        }

        private void Tabs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, so only a change of Tabs
            // itself counts. The null check covers the event firing during InitializeComponent,
            // before the view model exists.
            if (e.Source == Tabs && ChangeStoryTab.IsSelected)
                _mainViewModel?.LoadChangeStory();
        }
    }
}
