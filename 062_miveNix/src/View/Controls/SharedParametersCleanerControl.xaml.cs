/*
 * Code-behind for a control with a grid of SharedParameter items, styled and localized in its
 * constructor. The selection event and the search-text event share one handler. It counts selected
 * parameters whose IsVisible is true, writes the number to a label and enables the remove button
 * only when the count is above zero.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for SharedParametersCleanerControl.xaml
    /// </summary>
    public partial class SharedParametersCleanerControl
    {
        /// <summary>Initializes a new instance of the <see cref="SharedParametersCleanerControl" /> class.</summary>
        public SharedParametersCleanerControl()
        {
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

        private void OnSelectionOrSeachChanged()
        {
            // OfType skips any selected item that is not a SharedParameter. For example, four
            // selected that are all hidden leaves the count at 0 and the button disabled.
            var selectedVisibleItemCount = DgSharedParameters
                .SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelectedParameters.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
