/*
 * Dialog code-behind that lists a family's parameters grouped by Group, so the user can pick one
 * whose formula is imported. Accept is enabled only when the picked parameter has a non-empty
 * formula, and a text line echoes that formula. Accept and Cancel set DialogResult, which closes a
 * modally shown dialog.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using dalnoRex.Models.ParameterModels.Editor;
using ModPlusAPI;

namespace dalnoRex.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для ImportFormulaWindow.xaml
    /// </summary>
    public partial class ImportFormulaWindow
    {
        public ImportFormulaWindow(string familyName, List<FamilyParameterWrapper> parameters)
        {
            InitializeComponent();
            Title = Language.GetItem("t189") + ": " + familyName;

            // With no parameters, only the message is shown, and the grid and the formula line are
            // hidden.
            if (parameters.Count == 0)
            {
                TbNoParameterMessage.Visibility = Visibility.Visible;
                DgParameters.Visibility = Visibility.Collapsed;
                TbImportedFormula.Visibility = Visibility.Collapsed;
            }
            else
            {
                TbNoParameterMessage.Visibility = Visibility.Collapsed;
                DgParameters.Visibility = Visibility.Visible;
                TbImportedFormula.Visibility = Visibility.Visible;

                // The view wraps the caller's list and groups rows by the property named "Group".
                var lcv = new ListCollectionView(parameters);
                lcv.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                DgParameters.ItemsSource = lcv;
            }
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgParameters.SelectedItem is FamilyParameterWrapper parameterWrapper)
            {
                // Reads Value without a null check, so every row needs a Value. A null or empty
                // formula keeps Accept disabled.
                BtAccept.IsEnabled = !string.IsNullOrEmpty(parameterWrapper.Value.Formula);
                TbImportedFormula.Text = Language.GetItem("t189") + ": " + parameterWrapper.Value.Formula;
            }
            else
            {
                BtAccept.IsEnabled = false;
                TbImportedFormula.Text = Language.GetItem("t189") + ":";
            }
        }
    }
}
