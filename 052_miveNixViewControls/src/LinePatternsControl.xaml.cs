/*
 * Code-behind for a line pattern list. The constructor loads the markup, then applies the style
 * and language providers to its resources. Selecting rows in the grid or typing in the search box
 * both run one method, which recounts the selected patterns that are visible and turns the remove
 * button on or off.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для LinePatternsControl.xaml
    /// </summary>
    public partial class LinePatternsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinePatternsControl"/> class.
        /// </summary>
        public LinePatternsControl()
        {
            // The XAML must load first so that Resources already holds the dictionaries that the
            // next three calls adjust.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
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
            // OfType skips any selected row that is not a LinePatternWrapper, and the filter drops
            // wrappers whose IsVisible is false. For example, three selected patterns with one not
            // visible give "2" and an enabled button, while no selection gives "0" and a disabled
            // one.
            var count = DgLinePatterns.SelectedItems.OfType<Models.LinePatternWrapper>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelectedLinePatterns.IsEnabled = count > 0;
        }
    }
}
