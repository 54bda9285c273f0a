/*
 * Sets the settings window's localized title and appends a restricted-mode marker when the
 * plugin's function is not registered as bought.
 */
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        /// <inheritdoc />
        public SettingsWindow()
        {
            InitializeComponent();

            Title = Language.GetCommonItem("settings");
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                Title += " [" + Language.GetCommonItem("restrictedMode") + "]";
        }
    }
}
