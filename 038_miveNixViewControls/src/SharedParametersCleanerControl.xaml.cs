/*
 * Code-behind for a WPF control that lists shared parameters in DgSharedParameters. Both the
 * grid's selection change and the search box's text change run one recount. That recount counts
 * selected SharedParameter items whose IsVisible is true, writes the number to TbSelectedCount and
 * enables the remove button only when the count is positive.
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
    /// Interaction logic for SharedParametersCleanerControl.xaml
    /// </summary>
    public partial class SharedParametersCleanerControl
    {
        public SharedParametersCleanerControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgSharedParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Selected rows with IsVisible false are left out. For example, 5 selected with 5 not
            // visible give 0, and the remove button stays disabled.
            var c = DgSharedParameters.SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelectedParameters.IsEnabled = c > 0;
        }
    }
}
