namespace mideDor.UI.Windows;

using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

/// <summary>
/// Interaction logic for CheckByFilterControl.xaml
/// </summary>
public partial class CheckByFilterControl
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="CheckByFilterControl"/>.
    /// </summary>
    public CheckByFilterControl()
    {
        InitializeComponent();
        // Style and language providers are applied after InitializeComponent, once Resources holds
        // the loaded dictionaries; the second call adds the shared "LangCommon" strings.
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
