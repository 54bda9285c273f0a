using ModPlusStyle.Controls;
using System.Diagnostics.CodeAnalysis;
using ModPlusAPI;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "NotAccessedField.Local")]
    public partial class SettingsWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsWindow"/> class.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetCommonItem("settings");
            // Adds a restricted-mode marker to the title when the function has not been bought.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                Title += $" [{ModPlusAPI.Language.GetCommonItem("restrictedMode")}]";
        }
    }
}
