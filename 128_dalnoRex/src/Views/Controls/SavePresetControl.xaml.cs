/*
 * Code-behind for the preset saving control; the constructor applies the shared window style and
 * both the default and common language providers to its resources.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
namespace dalnoRex.Views.Controls;
/// <summary>
/// Логика взаимодействия для SavePresetControl.xaml
/// </summary>
public partial class SavePresetControl
{
    public SavePresetControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }
}
