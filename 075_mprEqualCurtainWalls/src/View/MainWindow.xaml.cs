/*
 * Code-behind of the window that finds equal curtain walls. It sets the localized plugin title and
 * forwards the load event, the close event and both find buttons to commands on MainContext.
 * DataContext must already be a MainContext when these events fire, or the casts throw.
 */
using System;
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Windows.Controls;
using mprEqualCurtainWalls.ViewModel;

namespace mprEqualCurtainWalls.View
{
    /// <summary>
    /// Окно поиска одинаковых витражей
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Runs the context's load command with a null parameter once the window has loaded.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e) => ((MainContext)DataContext).OnLoadedCommand.Execute(null);

        /// <summary>
        /// Runs the context's close command with a null parameter after the window has closed.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e) => ((MainContext)DataContext).OnClosedCommand.Execute(null);

        private void Find_OnClick(object sender, RoutedEventArgs e)
        {
            // Both find buttons share this handler, and the sender decides the scope.
            // BtCurrentView limits the search to the current view, and any other sender searches
            // the whole project. The window is passed along with the option.
            var option = ReferenceEquals(sender, BtCurrentView) ? ButtonOption.CurrentView : ButtonOption.WholeProject;
            ((MainContext)DataContext).FindEqualCurtainWalls.Execute(new ButtonWithOptionsArgs(this, option));
        }
    }
}
