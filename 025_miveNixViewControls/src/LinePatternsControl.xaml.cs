/*
 * Shows how many selected line pattern rows are visible and enables the remove button only when
 * that number is above zero. Grid selection changes and search text changes both call one shared
 * recount method.
 */
using System.Linq;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using miveNix.Models;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for LinePatternsControl.xaml
    /// </summary>
    public partial class LinePatternsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinePatternsControl"/> class.
        /// </summary>
        public LinePatternsControl()
        {
            // Markup loads first so the resource dictionary holds its entries before the style and
            // the two language providers are applied to it.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
        
        private void DgLinePatterns_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSearchChanged();
        }
        
        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSearchChanged();
        }
        
        private void OnSelectionOrSearchChanged()
        {
            // OfType drops selected items of any other type, and only items with IsVisible true
            // are counted; of three selected with one not visible, the count is 2.
            var selCount = DgLinePatterns.SelectedItems.OfType<LinePatternWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selCount.ToString();
            BtRemoveSelectedLinePatterns.IsEnabled = selCount > 0;
        }
    }
}
