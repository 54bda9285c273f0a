namespace belviRex
{
    using System.Windows;

    /// <summary>
    /// Главное окно плагина: конфигурации и их стратегии, запуск заполнения и проверки
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Главное окно плагина
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += (_, _) => (DataContext as MainContext)?.OnLoadedCommand.Execute(this);
            Closed += (_, _) => (DataContext as MainContext)?.OnClosedCommand.Execute(null);
        }

        /// <summary>
        /// Показать индикатор загрузки
        /// </summary>
        public void ShowProgressRing() => ProgressRing.Visibility = Visibility.Visible;

        /// <summary>
        /// Скрыть индикатор загрузки
        /// </summary>
        public void HideProgressRing() => ProgressRing.Visibility = Visibility.Collapsed;
    }
}
