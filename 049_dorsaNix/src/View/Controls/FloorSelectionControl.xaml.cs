/*
 * Code-behind for a control that loads its markup and applies the ModPlus style and language
 * providers to its own resources.
 */
namespace dorsaNix.View.Controls;

public partial class FloorSelectionControl
{
    public FloorSelectionControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
