namespace mpConfig.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Меню ModPlus в продукте: группы, кнопки и установленные плагины для перетаскивания в меню
    /// </summary>
    public partial class Customize : UserControl
    {
        public Customize()
        {
            InitializeComponent();
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
