namespace mpConfig.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels;

    /// <summary>
    /// Настройки: пользователь, язык, темы, серверы лицензий, прокси, версии компонентов
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }

        // the password box has no bindable password: it is saved with the other proxy settings on change
        private void TbProxyPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as MainViewModel)?.SaveProxySettings();
        }
    }
}
