namespace mideDor.UI.Windows;

using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

/// <summary>
/// Interaction logic for SettingsControl.xaml
/// </summary>
public partial class SettingsControl
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="SettingsControl"/>.
    /// </summary>
    public SettingsControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
