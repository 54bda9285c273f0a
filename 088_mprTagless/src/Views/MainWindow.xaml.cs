/*
 * Main plugin window titled with the plugin's localized name. It shows its main grid when a data
 * context is set and otherwise shows a message block instead.
 */
using System.Windows;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mprTagless.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModPlusWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every DataContext change. With null, the grid is hidden, keeping its
            // layout space, and the message is shown.
            MainGrid.Visibility = DataContext == null ? Visibility.Hidden : Visibility.Visible;
            TbNotWorkInFamily.Visibility = DataContext == null ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
