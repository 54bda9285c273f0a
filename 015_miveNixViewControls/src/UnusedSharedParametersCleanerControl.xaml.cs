/*
 * Code-behind for a WPF user control showing unused shared parameters in a data grid with a search
 * box. Selection and search changes share one recount of visible selected SharedParameter items.
 * That recount updates a label and enables or disables the remove button.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnusedSharedParametersCleanerControl.xaml
    /// </summary>
    public partial class UnusedSharedParametersCleanerControl : UserControl
    {
        public UnusedSharedParametersCleanerControl()
        {
            // InitializeComponent must come first, because the styling and language calls below
            // work on the Resources dictionary it fills from XAML.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgSharedParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        // ReSharper disable once InconsistentNaming
        private void OnSelectionOrSeachChanged()
        {
            // OfType skips items of other types, and IsVisible skips selected but hidden
            // parameters.
            var count = DgSharedParameters.SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
