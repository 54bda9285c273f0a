namespace mprContextFilter.View
{
    using System.Windows;
    using ModPlusAPI;

    /// <summary>
    /// Запуск и остановка фильтра, способ его вызова
    /// </summary>
    public partial class StartupWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartupWindow"/> class.
        /// </summary>
        public StartupWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            ChkStartupOnRevitLoad.IsChecked = App.StartupOnRevitLoad;
            RbCtrlAndMouse.IsChecked = App.UseCtrlAndMouse;
            RbKeySequence.IsChecked = App.UseKeySequence;
            RbKeyCombination.IsChecked = App.UseKeyCombination;
            TbKeySequence.Text = App.KeqSequence;
            TbKeyCombination.Text = App.KeyCombination;
            ChkNotCloseAfterAction.IsChecked = App.NotCloseAfterAction;
            BtStartStop.Content = App.IsStarted ? "Stop" : "Start";
        }

        private void BtStartStop_OnClick(object sender, RoutedEventArgs e)
        {
            // The settings are read by the filter when it starts, so a running filter is stopped and started anew
            App.StartupOnRevitLoad = ChkStartupOnRevitLoad.IsChecked == true;
            App.UseCtrlAndMouse = RbCtrlAndMouse.IsChecked == true;
            App.UseKeySequence = RbKeySequence.IsChecked == true;
            App.UseKeyCombination = RbKeyCombination.IsChecked == true;
            App.KeqSequence = TbKeySequence.Text;
            App.KeyCombination = TbKeyCombination.Text;
            App.NotCloseAfterAction = ChkNotCloseAfterAction.IsChecked == true;
            if (App.IsStarted)
                App.Stop();
            else
                App.Start();
            Close();
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e) => Close();
    }
}
