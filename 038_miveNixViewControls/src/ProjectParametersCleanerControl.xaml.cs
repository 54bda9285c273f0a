/*
 * Code-behind for a WPF control that lists project parameters in DgProjectParameters. Changes to
 * the grid selection and to the search text both call one recount. That recount counts the
 * selected ProjectParameter items whose IsVisible is true, shows the number and enables the remove
 * button only when it is above zero.
 */
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ProjectParametersCleanerControl.xaml
    /// </summary>
    public partial class ProjectParametersCleanerControl
    {
        public ProjectParametersCleanerControl()
        {
            // InitializeComponent comes first so the XAML resources exist before the styling and
            // language calls below work on them.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgProjectParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Items of any other type are skipped by OfType. For example, 4 selected rows with 1
            // not visible give 3, and an empty selection gives 0, which disables the button.
            var c = DgProjectParameters.SelectedItems.OfType<ProjectParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelectedParameters.IsEnabled = c > 0;
        }
    }
}
