/*
 * Code-behind for a control whose DgViewFilters grid holds ViewFilter items. The constructor
 * applies the shared style and the default and LangCommon language providers. After that, grid
 * selection changes and search text changes go through one recount method, which refreshes the
 * selected-count label and the remove-selected button.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ViewFiltersCleanerControl.xaml
    /// </summary>
    public partial class ViewFiltersCleanerControl
    {
        /// <summary>Initializes a new instance of the <see cref="ViewFiltersCleanerControl" /> class.</summary>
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
            // This counts selected ViewFilter items with IsVisible true. One selected visible
            // filter shows 1 and enables the button, while an empty selection shows 0 and disables
            // it.
            var selectedVisibleItemCount = DgViewFilters
                .SelectedItems.OfType<ViewFilter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelected.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
