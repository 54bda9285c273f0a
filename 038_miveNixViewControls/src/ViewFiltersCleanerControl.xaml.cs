/*
 * Code-behind for a WPF control that lists view filters in DgViewFilters. Both the grid selection
 * handler and the search text handler call one recount. That recount counts selected ViewFilter
 * items with IsVisible true, writes the number to TbSelectedCount and enables BtRemoveSelected
 * only when the number is positive.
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
    public partial class ViewFiltersCleanerControl
    {
        public ViewFiltersCleanerControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // An empty selection, or one where no ViewFilter is visible, yields 0 and disables the
            // button. For example, 2 visible of 3 selected yield 2.
            var c = DgViewFilters.SelectedItems.OfType<ViewFilter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelected.IsEnabled = c > 0;
        }
    }
}
