/*
 * User control for tag settings: on construction it applies the shared style to its resources and
 * connects both its own language dictionary and "LangCommon". Its two handlers open the popup
 * listing allowable categories and close that popup once a configuration is added.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace elveRa.View
{
    /// <summary>
    /// Interaction logic for TagConfigurationControl.xaml
    /// </summary>
    public partial class TagConfigurationControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TagConfigurationControl"/>.
        /// </summary>
        public TagConfigurationControl()
        {
            InitializeComponent();
            // The style is applied first, and then both language providers are set on the same
            // Resources: the default one and "LangCommon".
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void BtAllowableCategories_OnClick(object sender, RoutedEventArgs e)
        {
            PopupAllowableCategories.IsOpen = true;
        }

        private void BtAddConfiguration_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the category popup after the add button is pressed; this handler does not add
            // anything itself.
            PopupAllowableCategories.IsOpen = false;
        }
    }
}
