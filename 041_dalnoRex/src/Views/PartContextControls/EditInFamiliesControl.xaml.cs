/*
 * Code-behind for a control that styles and localizes its resources. It then mirrors the
 * DataGrid's selected rows into the SelectedParameters collection of the edit actions context
 * reached through its DataContext.
 */
namespace dalnoRex.Views.PartContextControls
{
    using System.Linq;
    using System.Windows.Controls;
    using Models.ParameterModels.Edit;
    using PartContexts;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for EditInFamiliesControl.xaml
    /// </summary>
    public partial class EditInFamiliesControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditInFamiliesControl"/>
        /// </summary>
        public EditInFamiliesControl()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The DataContext must be a BaseEditContext here; any other non-null object makes the
            // cast throw InvalidCastException.
            EditActionsContext eam = ((BaseEditContext)DataContext).EditActionsContext;
            // Clearing first and re-adding the whole current selection keeps the collection equal
            // to the grid's selection. For example, deselecting one of three rows leaves two; rows
            // that are not EditBaseParameter are skipped.
            eam.SelectedParameters.Clear();
            foreach (EditBaseParameter p in DgParameters.SelectedItems.OfType<EditBaseParameter>())
            {
                eam.SelectedParameters.Add(p);
            }
        }
    }
}
