namespace mpConfig
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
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
            _mainViewModel = new MainViewModel(this);
            DataContext = _mainViewModel;
            Closing += (_, e) => e.Cancel = _mainViewModel.OnClosing();
            Closed += (_, _) =>
            {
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
            if (e.Source == Tabs && ChangeStoryTab.IsSelected)
                _mainViewModel?.LoadChangeStory();
        }
    }
}
