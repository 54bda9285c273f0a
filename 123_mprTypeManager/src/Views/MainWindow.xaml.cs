/*
 * Main window code-behind: after loading its markup it sets the title to the plugin's localized
 * name, looked up from a new connector.
 */
using ModPlusAPI;
using System.CodeDom.Compiler;
using ModPlusStyle.Controls;

namespace mprTypeManager.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
