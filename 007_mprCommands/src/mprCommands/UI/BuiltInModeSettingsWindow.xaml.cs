/*
 * Code-behind of the built-in mode settings window; the constructor loads the XAML and sets the
 * title from the localized item with key "t3".
 */
using ModPlusAPI;

namespace mprCommands.UI
{
    /// <summary>
    /// Interaction logic for BuiltInModeSettingsWindow.xaml
    /// </summary>
    public partial class BuiltInModeSettingsWindow
    {
        public BuiltInModeSettingsWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("t3");
        }
    }
}
