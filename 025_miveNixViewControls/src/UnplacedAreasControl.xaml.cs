/*
 * Counts the visible selected rows in the area grid, writes the number to a label, and enables the
 * remove button only for a positive count. Selection changes and search text changes both trigger
 * this recount.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for UnplacedAreasControl.xaml
    /// </summary>
    public partial class UnplacedAreasControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnplacedAreasControl"/> class.
        /// </summary>
        public UnplacedAreasControl()
        {
            // Style and language providers need the dictionary that the markup has just filled.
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
            // Only selected SpatialElementWrapper items with IsVisible true are counted; anything
            // else in the selection is ignored.
            var selCount = DgAreas.SelectedItems.OfType<SpatialElementWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            BtRemoveSelected.IsEnabled = selCount > 0;
        }
    }
}
