/*
 * Dialog for entering a name and description: it connects the "LangCommon" language dictionary,
 * sets a localized title, and closes with a true result when accept is pressed.
 */
using System.Windows;
using ModPlusAPI;

namespace elveRa.View
{
    /// <summary>
    /// Interaction logic for StateStorageItemNameAndDescriptionWindow.xaml
    /// </summary>
    public partial class StateStorageItemNameAndDescriptionWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="StateStorageItemNameAndDescriptionWindow"/>.
        /// </summary>
        public StateStorageItemNameAndDescriptionWindow()
        {
            InitializeComponent();
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            Title = Language.GetItem("h3");
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true; any other way of closing leaves the result not true.
            DialogResult = true;
        }
    }
}
