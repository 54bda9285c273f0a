/*
 * Code-behind for a control that lists SpatialElementWrapper items in the DgAreas grid. Its
 * constructor applies the common style and both the default and LangCommon language providers.
 * Both the grid's selection event and the search box's text event then recount the selected
 * visible items and refresh the counter text and the remove-selected button.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for UnplacedAreasControl.xaml
    /// </summary>
    public partial class UnplacedAreasControl
    {
        /// <summary>Initializes a new instance of the <see cref="UnplacedAreasControl" /> class.</summary>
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
            // Only wrappers with IsVisible true are counted. For example, two selected with one
            // visible gives 1, which enables the button.
            var selectedVisibleItemCount = DgAreas
                .SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelected.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
