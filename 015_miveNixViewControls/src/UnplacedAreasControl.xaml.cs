/*
 * Code-behind for a WPF user control listing areas, wrapped as SpatialElementWrapper, in a data
 * grid with a search box. Selection and search changes share one recount that sets the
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
    /// Interaction logic for UnplacedAreasControl.xaml
    /// </summary>
    public partial class UnplacedAreasControl : UserControl
    {
        public UnplacedAreasControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgAreas_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Hidden rows are not counted even when selected. Two selected areas, both with
            // IsVisible false, give 0 and a disabled button.
            var count = DgAreas.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
