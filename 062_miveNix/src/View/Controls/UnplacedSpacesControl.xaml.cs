/*
 * Code-behind for a control that shows SpatialElementWrapper items in the DgSpaces grid. The
 * constructor styles and localizes the resource dictionary. The selection and search-text handlers
 * both call one method, which keeps the selected-count label and the remove-selected button in
 * step with the current selection.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for UnplacedSpacesControl.xaml
    /// </summary>
    public partial class UnplacedSpacesControl
    {
        /// <summary>Initializes a new instance of the <see cref="UnplacedSpacesControl" /> class.</summary>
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
            // The count covers selected wrappers with IsVisible true. For example, five selected
            // with two hidden gives 3, and the button is enabled for any count above zero.
            var selectedVisibleItemCount = DgSpaces
                .SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelected.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
