/*
 * Code-behind for a WPF user control listing rooms as SpatialElementWrapper items in a data grid
 * with a search box. Changing the selection or the search text recounts the visible selected
 * rooms. It shows the number and enables removal only for a positive count.
 */
using System.Linq;
using System.Windows.Controls;
using miveNix.Models;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnplacedRoomsControl.xaml
    /// </summary>
    public partial class UnplacedRoomsControl : UserControl
    {
        public UnplacedRoomsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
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
            var count = DgRooms.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            // With nothing selected, or only hidden rows selected, the count is 0 and the remove
            // button is disabled.
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
