/*
 * Code-behind for the arithmetic parameter-name pattern control. Its constructor only loads the
 * XAML, then applies the ModPlus theme and the plugin and common language resources to the
 * control's own resource dictionary.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using mprCopyParameterValues.ViewModels;
using mprCopyParameterValues.ViewModels.Patterns;

namespace mprCopyParameterValues.View.Controls;

/// <summary>
/// Interaction logic for ArithmeticParameterNamePattern.xaml
/// </summary>
public partial class ArithmeticParameterNamePattern
{
    public ArithmeticParameterNamePattern()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
