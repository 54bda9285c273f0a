/*
 * Code-behind for a control that applies ModPlus styling and language providers to its resources.
 * It then copies every DataGrid selection change into the SelectedParameters collection of the
 * DataContext's edit actions context.
 */
namespace dalnoRex.Views.PartContextControls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models.ParameterModels.Edit;
    using PartContexts;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for EditInProjectControl.xaml
    /// </summary>
    public partial class EditInProjectControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditInProjectControl"/>
        /// </summary>
        public EditInProjectControl()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // DataContext is expected to be a BaseEditContext; a different non-null object makes
            // this cast throw InvalidCastException.
            EditActionsContext eam = ((BaseEditContext)DataContext).EditActionsContext;
            // The collection is rebuilt from scratch on each change, so it always matches the
            // grid. For example, adding a fourth row to three selected rows yields four entries,
            // not duplicates.
            eam.SelectedParameters.Clear();
            foreach (EditBaseParameter p in DgParameters.SelectedItems.OfType<EditBaseParameter>())
            {
                eam.SelectedParameters.Add(p);
            }
        }
    }
}
