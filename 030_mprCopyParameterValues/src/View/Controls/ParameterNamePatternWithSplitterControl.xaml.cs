/*
 * Code-behind for the pattern control with splitter. It loads the XAML, then applies the ModPlus
 * theme and the plugin and common language resources to the control's resources.
 */
using System.Windows.Controls;
using ModPlusAPI;

namespace mprCopyParameterValues.View.Controls;

/// <summary>
/// Interaction logic for ParameterNamePatternWithSplitterControl.xaml
/// </summary>
public partial class ParameterNamePatternWithSplitterControl
{
    public ParameterNamePatternWithSplitterControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
