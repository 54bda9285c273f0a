/*
 * Keeps a selected-count label and a remove button in step with the project parameter grid. Both
 * selection changes and search text edits run one recount, so the figure is refreshed on either
 * event.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ProjectParametersCleanerControl.xaml
    /// </summary>
    public partial class ProjectParametersCleanerControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectParametersCleanerControl"/> class.
        /// </summary>
        public ProjectParametersCleanerControl()
        {
            // Style and language resources are applied only after the markup has filled the
            // resource dictionary.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // Counts only selected ProjectParameter items whose IsVisible is true; when none
            // qualify, the label reads 0 and the button is disabled.
            var selCount = DgProjectParameters.SelectedItems.OfType<ProjectParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            BtRemoveSelectedParameters.IsEnabled = selCount > 0;
        }
    }
}
