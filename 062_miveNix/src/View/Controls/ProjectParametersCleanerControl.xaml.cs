/*
 * Code-behind for a control that lists ProjectParameter items in a data grid. The constructor
 * applies the shared style and two language providers, the default one and LangCommon, to the
 * control's resources. After that, a grid selection change and a search text change both run one
 * recount, which updates a selected-count label and enables or disables the remove button.
 */
namespace miveNix.View.Controls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ProjectParametersCleanerControl.xaml
    /// </summary>
    public partial class ProjectParametersCleanerControl
    {
        /// <summary>Initializes a new instance of the <see cref="ProjectParametersCleanerControl" /> class.</summary>
        public ProjectParametersCleanerControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgProjectParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void TbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionOrSeachChanged();
        }

        private void OnSelectionOrSeachChanged()
        {
            // OfType drops any selected entry that is not a ProjectParameter, and the lambda skips
            // items whose IsVisible is false. For example, three selected with one hidden gives 2,
            // so the label shows 2 and the button is enabled; an empty selection gives 0 and
            // disables it.
            var selectedVisibleItemCount = DgProjectParameters
                .SelectedItems.OfType<ProjectParameter>().Count(p => p.IsVisible);
            TbSelectedCount.Text = selectedVisibleItemCount.ToString();
            BtRemoveSelectedParameters.IsEnabled = selectedVisibleItemCount > 0;
        }
    }
}
