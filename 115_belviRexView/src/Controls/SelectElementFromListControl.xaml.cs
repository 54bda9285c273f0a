/*
 * Loads the XAML layout, then applies the ModPlus window style to the control's resources and
 * binds them to the shared "LangCommon" language provider.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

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
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
