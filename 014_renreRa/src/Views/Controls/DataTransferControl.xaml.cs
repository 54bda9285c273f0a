/*
 * Sets up a control that loads its XAML, applies the library style and language providers to its
 * resources (the default one and "LangCommon"), and toggles or closes the PopupDataTransfer popup
 * from its buttons.
 */
using System.Windows.Controls;

namespace renreRa.Views.Controls
{
    /// <summary>
    ///  Interaction logic for DataTransferControl.xaml
    /// </summary>
    public partial class DataTransferControl
    {
        /// <summary>
        /// Контрол переноса чистовой отделки
        /// </summary>
        public DataTransferControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void ButtonDataTransfer_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender as Button;
            // Only the button named BtDataTransfer toggles the popup; other senders wired to this
            // handler change nothing.
            if (button?.Name == "BtDataTransfer")
            {
                PopupDataTransfer.IsOpen = !PopupDataTransfer.IsOpen;
            }
        }

        private void BtClosePopup_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing is unconditional, so this handler works from any close button inside the
            // popup.
            PopupDataTransfer.IsOpen = false;
        }
    }
}
