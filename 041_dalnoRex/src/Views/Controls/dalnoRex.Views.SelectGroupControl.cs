/*
 * Builds the panel's XAML, applies the ModPlus style to its resources and links them to the
 * default and "LangCommon" language providers.
 */
namespace dalnoRex.Views.Controls;

using System.Windows.Controls;

/// <summary>
/// Панель выбора группы
/// </summary>
public partial class SelectGroupControl : UserControl
{
    /// <summary>
    /// Инициализация нового экземпляра
    /// </summary>
    public SelectGroupControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
