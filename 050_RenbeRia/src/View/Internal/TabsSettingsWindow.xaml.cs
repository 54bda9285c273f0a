using System.Windows;

namespace RenbeRia.View.Internal
{
    /// <summary>
    /// Окно настроек вкладок документов: DataContext - настройки <see cref="Models.Internal.TabsSettings"/>,
    /// их раскраска и вид вкладок с образцами
    /// </summary>
    internal partial class TabsSettingsWindow
    {
        public TabsSettingsWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("RevitDlls", "h15");
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
