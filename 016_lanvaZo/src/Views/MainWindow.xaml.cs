/*
 * Main plugin window. It creates its MainContext before InitializeComponent so bindings find the
 * context, and passes itself so the context can hide and reopen it. Loaded and Closed run the
 * context's initialize and save commands.
 */
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI.Abstractions;
using ModPlusStyle.Controls;
using lanvaZo.Abstractions;
using lanvaZo.ViewModels;
using IClosable = ModPlusAPI.Abstractions.IClosable;

namespace lanvaZo.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IHideable, IClosable
    {
        public MainWindow(UIDocument uiDocument)
        {
            DataContext = new MainContext(uiDocument, this);
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        void IHideable.Hide() => Hide();

        void IClosable.Close() => Close();

        private void MainWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e) => ((MainContext)DataContext).InitializeCommand.Execute(null);

        private void MainWindow_OnClosed(object sender, System.EventArgs e) => ((MainContext)DataContext).OnClosedCommand.Execute(null);
    }
}
