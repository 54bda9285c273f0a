/*
 * Code-behind for a user control. After its XAML loads, it applies the ModPlus style and language
 * providers to its resources, and it keeps the remove-selected button enabled only while the
 * parameter grid has a selection.
 */
namespace dalnoRex.Views.PartContextControls
{
using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

/// <summary>
/// Interaction logic for CreateInFamiliesControl.xaml
/// </summary>
public partial class CreateInFamiliesControl
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="CreateInFamiliesControl"/>
    /// </summary>
    public CreateInFamiliesControl()
    {
        InitializeComponent();

        // This runs after InitializeComponent because the resource dictionary declared in XAML is
        // only filled at that point.
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }

    private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        BtRemoveSelected.IsEnabled = DgParameters.SelectedItems.Count > 0;
    }
}
}
