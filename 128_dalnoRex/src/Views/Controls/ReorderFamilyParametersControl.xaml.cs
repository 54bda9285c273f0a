/*
 * Code-behind for the family parameter reordering control; the constructor applies the shared
 * style and registers both the default and the common language providers on its resources.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для ReorderFamilyParametersControl.xaml
    /// </summary>
    public partial class ReorderFamilyParametersControl
    {
        public ReorderFamilyParametersControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
