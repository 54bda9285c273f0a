/*
 * Lets the user pick a condition table and edit its rows: selecting a table binds the edit group
 * to it and has the table build the grid's columns, and row selection toggles the row buttons. The
 * resources get both the default and the LangCommon language providers.
 */
namespace dorsaNix.View.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Models;

    /// <summary>
    /// Interaction logic for ClassificationControl.xaml
    /// </summary>
    public partial class ClassificationControl
    {
        /// <inheritdoc />
        public ClassificationControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void LbConditionTables_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected ConditionTable counts; a deselection or a non-table
            // item falls through to the else branch.
            if (e.AddedItems.OfType<ConditionTable>().FirstOrDefault() is { } conditionTable)
            {
                // Устанавливаем контекст данных на этот элемент
                GbConditionTableContent.DataContext = conditionTable;
                GbConditionTableContent.IsEnabled = true;

                // The grid is handed to the table first, then the table builds its columns, given
                // the owning window cast to MainWindow.
                conditionTable.SetDataGrid(DgConditions);
                conditionTable.BuildDataGridColumns((MainWindow)Window.GetWindow(this));
            }
            else
            {
                // With no table selected, the group is unbound and disabled and the old columns
                // are cleared.
                GbConditionTableContent.DataContext = null;
                GbConditionTableContent.IsEnabled = false;
                DgConditions.Columns.Clear();
            }
        }

        private void DgConditions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtRemoveRows.IsEnabled = DgConditions.SelectedItems.Count != 0;
            BtDuplicateRow.IsEnabled = DgConditions.SelectedItems.Count != 0;
            // Moving needs exactly one selected row; up is off at index 0 and down at the last
            // index, e.g. index 4 of 5 rows.
            BtMoveRowUp.IsEnabled = DgConditions.SelectedItems.Count == 1 &&
                                    DgConditions.Items.IndexOf(DgConditions.SelectedItem) > 0;
            BtMoveRowDown.IsEnabled = DgConditions.SelectedItems.Count == 1 &&
                                      DgConditions.Items.IndexOf(DgConditions.SelectedItem) <
                                      DgConditions.Items.Count - 1;
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }
    }
}
