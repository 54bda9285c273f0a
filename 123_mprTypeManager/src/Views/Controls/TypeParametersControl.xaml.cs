/*
 * Code-behind for the type parameter grid: it sets up style and language resources in the same way
 * as the other controls. It also handles cell selection so that selecting a cell in the column
 * shown second starts editing and toggles its check boxes in one step, without a second click.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using ModPlus.GongSolutions.Wpf.DragDrop.Utilities;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprTypeManager.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для TypeParametersControl.xaml
    /// </summary>
    public partial class TypeParametersControl
    {
        public TypeParametersControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        // https://stackoverflow.com/a/12331532/7208999
        // https://stackoverflow.com/a/333169/7208999
        private void Selector_OnSelected(object? sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is DataGridCell cell)
            {
                // DisplayIndex counts from zero and follows any column reordering, so the column
                // currently shown second is affected, whatever its place in the definition.
                if (cell.Column.DisplayIndex == 1)
                {
                    DataGrid dataGrid = (DataGrid)sender!;
                    // Editing starts before the toggle, so the check box change goes through the
                    // grid's edit cycle.
                    dataGrid.BeginEdit(e);
                    foreach (CheckBox checkBox in cell.GetVisualDescendents<CheckBox>())
                    {
                        // A null IsChecked is the indeterminate state; boxes in that state and
                        // disabled boxes are left unchanged.
                        if (checkBox.IsChecked != null && checkBox.IsEnabled)
                        {
                            checkBox.IsChecked = !checkBox.IsChecked;
                        }
                    }
                }
            }
        }
    }
}
