/*
 * Code-behind for a WPF user control listing view filters in a data grid with a search box. Both
 * selection and search text changes recount the visible selected ViewFilter items. The result is
 * shown in a label and gates the remove button.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ViewFiltersCleanerControl.xaml
    /// </summary>
    public partial class ViewFiltersCleanerControl : UserControl
    {
        public ViewFiltersCleanerControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgViewFilters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // The count is recomputed from scratch on each event, with no running total kept. One
            // visible selected filter gives 1 and enables removal.
            var count = DgViewFilters.SelectedItems.OfType<ViewFilter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
