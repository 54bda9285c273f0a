/*
 * Builds the control's XAML, applies the ModPlus style to its resources and links them to the
 * default language provider.
 */
namespace dalnoRex.Views.Controls;

using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для SpfControl.xaml
/// </summary>
public partial class SpfControl : UserControl
{
    public SpfControl()
    {
        InitializeComponent();
        ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
    }
}
