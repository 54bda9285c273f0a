/*
 * Code-behind for a WPF user control showing shared parameters in a data grid with a search box.
 * Each selection or search change recounts the selected SharedParameter items that are visible. It
 * writes the number to a label and enables removal only when the count is above zero.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SharedParametersCleanerControl.xaml
    /// </summary>
    public partial class SharedParametersCleanerControl : UserControl
    {
        public SharedParametersCleanerControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the dictionary already holds the resources loaded
            // from XAML.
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
            // OfType drops any selected item that is not a SharedParameter before the IsVisible
            // test.
            var count = DgSharedParameters.SelectedItems.OfType<SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelectedParameters.IsEnabled = count > 0;
        }
    }
}
