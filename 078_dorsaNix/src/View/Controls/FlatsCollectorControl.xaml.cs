/*
 * Drives the flat collection view: selections in the flats grid and the problem rooms grid decide
 * which of the merge, lock and add-to-flat buttons are enabled, and the add button hands the
 * chosen flat and rooms to the FlatsCollectorContext held as DataContext. Both grids scroll their
 * first selected item into view.
 */
namespace dorsaNix.View.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Contexts.Parts;

    /// <summary>
    /// Interaction logic for FlatsCollectorControl.xaml
    /// </summary>
    public partial class FlatsCollectorControl
    {
        /// <inheritdoc />
        public FlatsCollectorControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Merging needs at least two selected flats; locking needs at least one.
            BtMergeFlats.IsEnabled = DgFlats.SelectedItems.Count > 1;
            BtLockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
            CheckCanAddProblemRoomsToSelectedFlat();
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }

        /// <summary>
        /// Room selection also re-checks the add button, because that button depends on both grids.
        /// </summary>
        private void DgProblemRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckCanAddProblemRoomsToSelectedFlat();
            if (DgProblemRooms.SelectedItems.Count > 0)
                DgProblemRooms.ScrollIntoView(DgProblemRooms.SelectedItems[0]);
        }

        private void BtAddProblemRoomsToSelectedFlat_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is FlatsCollectorContext flatsCollectorContext)
            {
                // Relies on the button being enabled only when exactly one flat is selected; each
                // selected problem room is cast to RoomWrapper, and nothing happens if DataContext
                // is another type.
                flatsCollectorContext.AddProblemRoomsToSelectedFlatCommand(
                    (Models.Flat)DgFlats.SelectedItems[0],
                    DgProblemRooms.SelectedItems.OfType<object>().Select(o => (Models.RoomWrapper)o).ToList());
            }
        }

        private void CheckCanAddProblemRoomsToSelectedFlat()
        {
            BtAddProblemRoomsToSelectedFlat.IsEnabled = DgFlats.SelectedItems.Count == 1 &&
                                                        DgProblemRooms.SelectedItems.Count > 0;
        }
    }
}
