/*
 * Code-behind for a list of unplaced spaces. Once the markup loads, the constructor applies the
 * style and language providers to its resources. Both the grid's selection event and the search
 * box's text event feed one recount of the selected spaces that are visible. That recount drives
 * the count text and the remove button's enabled state.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для UnplacedSpacesControl.xaml
    /// </summary>
    public partial class UnplacedSpacesControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnplacedSpacesControl"/> class.
        /// </summary>
        public UnplacedSpacesControl()
        {
            // Resources is empty until the XAML loads, so the style and language calls must follow
            // this one.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // The count includes only visible SpatialElementWrapper rows. For example, three
            // selected spaces that are all visible show "3" with the button enabled.
            var count = DgSpaces.SelectedItems.OfType<Models.SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
