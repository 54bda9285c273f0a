/*
 * Code-behind for a user control whose constructor loads the XAML, then styles and localizes its
 * resources. Its grid handler copies the selected rows into the edit actions context held by the
 * data context.
 */
using System.Linq;
using System.Windows.Controls;
using dalnoRex.Models.ParameterModels.Edit;
using dalnoRex.PartContexts;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.PartContextControls
{
    /// <summary>
    /// Логика взаимодействия для EditInProjectControl.xaml
    /// </summary>
    public partial class EditInProjectControl
    {
        public EditInProjectControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes DataContext is a BaseEditContext; the cast throws otherwise.
            var actionContext = ((BaseEditContext)DataContext).EditActionsContext;
            // The list is rebuilt from scratch on every change, and OfType skips any selected row
            // that is not an EditBaseParameter.
            actionContext.SelectedParameters.Clear();
            foreach (EditBaseParameter baseParameter in DgParameters.SelectedItems.OfType<EditBaseParameter>())
            {
                actionContext.SelectedParameters.Add(baseParameter);
            }
        }
    }
}
