/*
 * Code-behind for a list of unplaced areas. After the markup is loaded, the constructor sets style
 * and language providers on its resources. Grid selection and search box edits both call one
 * recount. The recount shows how many selected areas are visible and enables the remove button
 * only for a nonzero count.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для UnplacedAreasControl.xaml
    /// </summary>
    public partial class UnplacedAreasControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnplacedAreasControl"/> class.
        /// </summary>
        public UnplacedAreasControl()
        {
            // The next three calls work on dictionaries that the XAML loads, so this call must
            // come first.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // Only visible SpatialElementWrapper items count. For example, two selected areas with
            // one not visible shows "1" and leaves the remove button enabled.
            var count = DgAreas.SelectedItems.OfType<Models.SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
