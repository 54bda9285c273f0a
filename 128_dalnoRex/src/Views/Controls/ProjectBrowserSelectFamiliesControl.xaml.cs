/*
 * Code-behind for the control that selects families in the project browser; the constructor
 * applies the shared window style and registers both the default and common language providers on
 * its resources.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для ProjectBrowserSelectFamiliesControl.xaml
    /// </summary>
    public partial class ProjectBrowserSelectFamiliesControl
    {
        public ProjectBrowserSelectFamiliesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
