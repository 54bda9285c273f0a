/*
 * Code-behind for a list of unplaced rooms. The constructor loads the markup and then applies
 * style and language providers to its resources. Whenever the selection or the search text
 * changes, one method recounts the selected rooms that are visible. The result sets both the count
 * text and whether the remove button can be pressed.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для UnplacedRoomsControl.xaml
    /// </summary>
    public partial class UnplacedRoomsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnplacedRoomsControl"/> class.
        /// </summary>
        public UnplacedRoomsControl()
        {
            // The XAML is loaded first because the calls that follow change the dictionaries it
            // places in Resources.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // Items that are not SpatialElementWrapper, or that have IsVisible false, are skipped.
            // For example, one selected room that is not visible gives "0" and disables removal.
            var count = DgRooms.SelectedItems.OfType<Models.SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
