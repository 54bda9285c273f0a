/*
 * Code-behind for the process variant control. It loads the XAML, then styles and localizes the
 * control's resource dictionary, including the "LangCommon" source.
 */
using System.Windows.Controls;
using ModPlusAPI;

namespace mprCopyParameterValues.View.Controls;

/// <summary>
/// Interaction logic for ProcessVariantControl.xaml
/// </summary>
public partial class ProcessVariantControl
{
    public ProcessVariantControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
