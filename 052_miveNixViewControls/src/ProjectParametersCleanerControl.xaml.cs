/*
 * Code-behind for a project parameter grid. The constructor loads the markup and then fits its
 * resources to the current style and language. Changes to the grid's selection and to the search
 * text both lead to one recount of the selected visible parameters. That count is shown as text
 * and decides whether the remove button is enabled.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для ProjectParametersCleanerControl.xaml
    /// </summary>
    public partial class ProjectParametersCleanerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectParametersCleanerControl"/> class.
        /// </summary>
        public ProjectParametersCleanerControl()
        {
            // InitializeComponent fills Resources from the XAML, so the style and language calls
            // must come after it.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgProjectParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing does not change the selection, but the recount still runs here because only
            // items with IsVisible true are counted.
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Two selected ProjectParameter items, both visible, give "2" and an enabled button.
            // If neither is visible, the count is 0 and the button is disabled.
            var count = DgProjectParameters.SelectedItems.OfType<Models.ProjectParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelectedParameters.IsEnabled = count > 0;
        }
    }
}
