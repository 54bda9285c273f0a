/*
 * Counts the visible selected rows in the space grid, writes the number to a label, and enables
 * the remove button only for a positive count. Selection changes and search text changes both
 * trigger this recount.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnplacedSpacesControl.xaml
    /// </summary>
    public partial class UnplacedSpacesControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnplacedSpacesControl"/> class.
        /// </summary>
        public UnplacedSpacesControl()
        {
            // Style and language providers need the dictionary that the markup has just filled.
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
            // Of five selected SpatialElementWrapper items with two not visible, the count is 3
            // and the button stays enabled.
            var selCount = DgSpaces.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            BtRemoveSelected.IsEnabled = selCount > 0;
        }
    }
}
