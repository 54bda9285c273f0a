/*
 * Code-behind for a WPF user control listing spaces as SpatialElementWrapper items in a data grid
 * with a search box. Selection and search text changes both run one recount. That recount sets the
 * selected-count label and enables or disables the remove button.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnplacedSpacesControl.xaml
    /// </summary>
    public partial class UnplacedSpacesControl : UserControl
    {
        public UnplacedSpacesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgSpaces_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Only selected rows with IsVisible true count. For five selected of which four are
            // visible, the label shows 4.
            var count = DgSpaces.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
