/*
 * Loads the control's XAML, applies the platform style to its resources and connects the
 * LangCommon language provider for its localized strings.
 */
using Platform = ModPlusAPI.Windows.Helpers.WindowHelpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Interaction logic for SelectElementFromListControl.xaml
    /// </summary>
    public partial class SelectElementFromListControl
    {
        public SelectElementFromListControl()
        {
            InitializeComponent();
            Platform.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
