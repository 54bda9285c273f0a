namespace mprSplitRebar.Views
{
    using System.Windows;
    using Enums;
    using ModPlusAPI;

    /// <summary>
    /// Окно настроек разрезки: кнопка выбора стержней закрывает его
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Как выбрать стержни после закрытия окна
        /// </summary>
        public RebarSelectionVariant RebarSelectionVariant { get; private set; }

        private void Split_OnClick(object sender, RoutedEventArgs e)
        {
            RebarSelectionVariant = ReferenceEquals(sender, BtInView)
                ? RebarSelectionVariant.InView
                : ReferenceEquals(sender, BtInHost) ? RebarSelectionVariant.InHost : RebarSelectionVariant.Pick;
            DialogResult = true;
        }
    }
}
