/*
 * Code-behind for a shared parameter grid. The constructor loads the markup, then styles and
 * localizes its resources, including the second "LangCommon" dictionary. Selection changes and
 * search text changes both call one method. That method counts the selected visible parameters,
 * writes the number to a text block and enables removal only when the number is above zero.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для SharedParametersCleanerControl.xaml
    /// </summary>
    public partial class SharedParametersCleanerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SharedParametersCleanerControl"/> class.
        /// </summary>
        public SharedParametersCleanerControl()
        {
            // The XAML has to load before the resource dictionary can be restyled or given
            // language providers.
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
            // The search box has no effect on the selection, yet the count can still change
            // because it filters on IsVisible.
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // A selection of five SharedParameter items with two not visible yields "3". A
            // selection with none visible yields "0" and a disabled button.
            var count = DgSharedParameters.SelectedItems.OfType<Models.SharedParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = count.ToString();
            BtRemoveSelectedParameters.IsEnabled = count > 0;
        }
    }
}
