namespace mprContextFilter.View
{
    using System;
    using System.Windows;
    using ModPlusAPI;
    using ViewModels;

    /// <summary>
    /// Фильтр в окне
    /// </summary>
    public partial class WindowMode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowMode"/> class.
        /// </summary>
        public WindowMode()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void WindowMode_OnLoaded(object sender, RoutedEventArgs e) => ((WindowModeViewModel)DataContext).LoadedCommand.Execute(null);

        private void WindowMode_OnClosed(object sender, EventArgs e) => ((WindowModeViewModel)DataContext).ClosedCommand.Execute(null);
    }
}
