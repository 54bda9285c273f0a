namespace mpConfig.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Продукты и их подключение, список плагинов
    /// </summary>
    public partial class Configuration : UserControl
    {
        public Configuration()
        {
            InitializeComponent();
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
