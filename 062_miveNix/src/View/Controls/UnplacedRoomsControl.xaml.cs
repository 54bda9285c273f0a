/*
 * Code-behind for a control whose DgRooms grid holds SpatialElementWrapper items. The resources
 * get the shared style and two language providers at construction. Every selection change in the
 * grid and every edit of the search text runs the same recount, which feeds the count label and
 * turns the remove-selected button on or off.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for UnplacedRoomsControl.xaml
    /// </summary>
    public partial class UnplacedRoomsControl
    {
        /// <summary>Initializes a new instance of the <see cref="UnplacedRoomsControl" /> class.</summary>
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

        private void OnSelectionOrSeachChanged()
        {
            // Selected items that are not SpatialElementWrapper, or whose IsVisible is false, are
            // left out. If none remain, the button is disabled.
            var selectedVisibleItemCount = DgRooms
                .SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelected.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
