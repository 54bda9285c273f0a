/*
 * Code-behind for a user control. The constructor loads the XAML and then styles and localizes the
 * resource dictionary that InitializeComponent has filled.
 */
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.PartContextControls
{
    /// <summary>
    /// Логика взаимодействия для CreateInFamiliesControl.xaml
    /// </summary>
    public partial class CreateInFamiliesControl
    {
        public CreateInFamiliesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The remove button is enabled only while at least one grid row is selected.
            BtRemoveSelected.IsEnabled = DgParameters.SelectedItems.Count > 0;
        }
    }
}
