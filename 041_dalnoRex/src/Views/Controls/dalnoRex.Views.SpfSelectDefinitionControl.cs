/*
 * Builds the control's XAML, applies the ModPlus style to its resources and links them to the
 * default and "LangCommon" language providers.
 */
namespace dalnoRex.Views.Controls;

using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для SpfSelectDefinitionControl.xaml
/// </summary>
public partial class SpfSelectDefinitionControl : UserControl
{
    public SpfSelectDefinitionControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
