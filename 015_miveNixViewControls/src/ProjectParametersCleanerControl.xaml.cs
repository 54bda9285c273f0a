/*
 * Code-behind for a WPF user control that lists project parameters in a data grid with a search
 * box. A change in grid selection and a change in search text both lead to one shared recount,
 * which keeps a selected-count label and the remove button in step.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ProjectParametersCleanerControl.xaml
    /// </summary>
    public partial class ProjectParametersCleanerControl : UserControl
    {
        public ProjectParametersCleanerControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the dictionary already holds the resources loaded
            // from XAML.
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
            // Only selected ProjectParameter items with IsVisible true are counted. With three
            // selected and one of them hidden, the label reads 2.
            var count = DgProjectParameters.SelectedItems.OfType<ProjectParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelectedParameters.IsEnabled = count > 0;
        }
    }
}
