/*
 * Code-behind for a WPF control that lists shared parameters in DgSharedParameters with a single
 * remove button. A selection change or a search text change recounts the selected SharedParameter
 * items whose IsVisible is true. That count is shown and enables BtRemoveSelected only when it is
 * above zero.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;
using ModPlusAPI;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnusedSharedParametersCleanerControl.xaml
    /// </summary>
    public partial class UnusedSharedParametersCleanerControl
    {
        public UnusedSharedParametersCleanerControl()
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
            // Rows of other types and rows with IsVisible false do not count. For example, 6
            // selected with 2 not visible give 4.
            var c = DgSharedParameters.SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = c.ToString();
            BtRemoveSelected.IsEnabled = c > 0;
        }
    }
}
