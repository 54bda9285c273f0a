/*
 * Code-behind for a list of unused shared parameters. The constructor loads the markup and then
 * adjusts the style and languages of its resources. Selection and search text changes both route
 * to one method. It counts the selected visible parameters, prints the number and enables the
 * remove button only when at least one is counted.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для UnusedSharedParametersCleanerControl.xaml
    /// </summary>
    public partial class UnusedSharedParametersCleanerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnusedSharedParametersCleanerControl"/> class.
        /// </summary>
        public UnusedSharedParametersCleanerControl()
        {
            // The XAML must load before the resource dictionary it fills can be restyled and
            // localized.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgSharedParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The recount also runs on search input, because the count depends on IsVisible and
            // not only on which rows are selected.
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // Rows that are not SharedParameter, or that have IsVisible false, are ignored. For
            // example, two selected with both not visible gives "0" and a disabled button.
            var count = DgSharedParameters.SelectedItems.OfType<Models.SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelected.IsEnabled = count > 0;
        }
    }
}
