/*
 * Code-behind for a control that lists condition tables and shows the selected table's conditions
 * in a data grid. Selecting a table makes it the data context of the content group box, hands it
 * the grid and has it build its columns for the host MainWindow. Clearing the selection undoes all
 * three steps.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;

namespace dorsaNix.View.Controls
{
    public partial class ClassificationControl
    {
        public ClassificationControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // The second call adds the "LangCommon" language provider to the same resources,
            // alongside the default one.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void LbConditionTables_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first ConditionTable among the added items counts; if there is none, the
            // else branch runs.
            if (e.AddedItems.OfType<Models.ConditionTable>().FirstOrDefault() is { } conditionTable)
            {
                GbConditionTableContent.DataContext = conditionTable;
                GbConditionTableContent.IsEnabled = true;
                // The table gets the grid before it builds its columns; the host window is cast to
                // MainWindow, so the control must be placed inside one.
                conditionTable.SetDataGrid(DgConditions);
                conditionTable.BuildDataGridColumns((MainWindow)Window.GetWindow(this));
            }
            else
            {
                GbConditionTableContent.DataContext = null;
                GbConditionTableContent.IsEnabled = false;
                DgConditions.Columns.Clear();
            }
        }

        private void DgConditions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removing and duplicating need at least one selected row.
            BtRemoveRows.IsEnabled = DgConditions.SelectedItems.Count != 0;
            BtDuplicateRow.IsEnabled = DgConditions.SelectedItems.Count != 0;
            // Moving needs exactly one selected row that is not already at the edge. With three
            // rows and index 2 selected, up is enabled (2 > 0) and down is disabled (2 < 2 is
            // false).
            BtMoveRowUp.IsEnabled = DgConditions.SelectedItems.Count == 1 &&
                                    DgConditions.Items.IndexOf(DgConditions.SelectedItem) > 0;
            BtMoveRowDown.IsEnabled = DgConditions.SelectedItems.Count == 1 &&
                                      DgConditions.Items.IndexOf(DgConditions.SelectedItem) < DgConditions.Items.Count - 1;
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgFlats.SelectedItems.Count > 0)
                DgFlats.ScrollIntoView(DgFlats.SelectedItems[0]);
        }
    }
}
