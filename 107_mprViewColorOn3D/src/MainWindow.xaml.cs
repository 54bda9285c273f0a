using System.Windows;
using ModPlusStyle.Controls;

namespace mprViewColorOn3D
{
    /// <content>
    /// Логика взаимодействия для MainWindow.xaml
    /// </content>
    public partial class MainWindow : ModPlusWindow
    {
        /// <summary>
        /// Конструктор класса <see cref="MainWindow"/>
        /// </summary>
        public MainWindow()
        {
            // Builds the window content from the XAML before the title is set, so the title is
            // applied to the initialized window.
            InitializeComponent();
            // The title comes from the plugin's localized name, taken from a fresh connector
            // instance.
            Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
