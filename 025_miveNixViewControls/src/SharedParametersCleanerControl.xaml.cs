/*
 * Reflects the shared parameter grid's selection in a count label and a remove button. Both the
 * selection handler and the search text handler call one recount, which is the only place either
 * control is updated.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SharedParametersCleanerControl.xaml
    /// </summary>
    public partial class SharedParametersCleanerControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SharedParametersCleanerControl"/> class.
        /// </summary>
        public SharedParametersCleanerControl()
        {
            // Markup loads before the style and language resources are applied to the control's
            // dictionary.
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
            // Items that are not SharedParameter, or whose IsVisible is false, are skipped; two
            // visible out of four selected gives 2.
            var selCount = DgSharedParameters.SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            // A zero count disables the button, so removal needs at least one visible selected
            // item.
            BtRemoveSelectedParameters.IsEnabled = selCount > 0;
        }
    }
}
