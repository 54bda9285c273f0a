/*
 * Code-behind for the copy rule set control. It loads the XAML, then styles and localizes the
 * control's resource dictionary with the plugin and "LangCommon" language sources.
 */
using System.Windows.Controls;
using ModPlusAPI;
using mprCopyParameterValues.ViewModels;

namespace mprCopyParameterValues.View.Controls;

/// <summary>
/// Interaction logic for CopyRuleSetControl.xaml
/// </summary>
public partial class CopyRuleSetControl
{
    public CopyRuleSetControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
