/*
 * Code-behind for the flat collector, which has a grid of flats and a grid of problem rooms. Their
 * selections enable the merge, lock and add-rooms buttons. Both selection handlers re-check the
 * add-rooms button because its state depends on both grids. Clicking that button passes the
 * selected flat and rooms to the FlatsCollectorContext bound as DataContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dorsaNix.Contexts.Parts;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Коллектор для квартир
    /// </summary>
    public partial class FlatsCollectorControl
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public FlatsCollectorControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Merging needs at least two selected flats; locking needs at least one.
            BtMergeFlats.IsEnabled = DgFlats.SelectedItems.Count > 1;
            BtLockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
            CheckCanAddProblemRoomsToSelectedFlat();
            // The first selected item is scrolled into view so the selection stays visible.
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }

        private void DgProblemRooms_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckCanAddProblemRoomsToSelectedFlat();
            if (DgProblemRooms.SelectedItems.Count > 0)
                DgProblemRooms.ScrollIntoView(DgProblemRooms.SelectedItems[0]);
        }

        private void BtAddProblemRoomsToSelectedFlat_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is FlatsCollectorContext context)
            {
                // The button is enabled only when exactly one flat is selected, so
                // SelectedItems[0] is that flat. Every selected problem room is cast to
                // RoomWrapper and gathered into a new list.
                context.AddProblemRoomsToSelectedFlatCommand(
                    (Models.Flat)DgFlats.SelectedItems[0],
                    DgProblemRooms.SelectedItems
                        .OfType<object>()
                        .Select(o => (Models.RoomWrapper)o)
                        .ToList());
            }
        }

        private void CheckCanAddProblemRoomsToSelectedFlat()
        {
            // For example, one flat and three problem rooms selected enables the button, while two
            // flats or no rooms disables it.
            BtAddProblemRoomsToSelectedFlat.IsEnabled = DgFlats.SelectedItems.Count == 1 &&
                                                        DgProblemRooms.SelectedItems.Count > 0;
        }
    }
}
