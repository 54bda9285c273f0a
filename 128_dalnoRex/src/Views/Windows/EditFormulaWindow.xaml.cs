/*
 * Code-behind for a formula editing window with two popups, one listing parameters and one listing
 * functions. Picking an item in either list inserts text into the formula control, clears the pick
 * and closes the popup. A search box filters the parameter list by setting each parameter's
 * visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dalnoRex.Models;
using dalnoRex.ViewModels;

namespace dalnoRex.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для EditFormulaWindow.xaml
    /// </summary>
    public partial class EditFormulaWindow
    {
        public EditFormulaWindow()
        {
            InitializeComponent();
        }

        private void BtInsertParameter_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggles, so a second click closes the popup.
            PopupInsertParameter.IsOpen = !PopupInsertParameter.IsOpen;
        }

        private void LbInsertParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LbInsertParameters.SelectedItem is FormulaEditParameter parameter)
            {
                FormulaControl.InsertOrReplaceText(parameter.Name);
                // Clearing the pick lets the same item be chosen again. It also raises this
                // handler once more with no selected item, and that call only closes the popup.
                LbInsertParameters.SelectedItem = null;
            }

            PopupInsertParameter.IsOpen = false;
        }

        private void TbSearchInsertParameter_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is EditFormulaContext context)
            {
                // An empty search shows every parameter. Otherwise the parameter stays visible on
                // a case-insensitive substring match, so "len" keeps "Length".
                if (string.IsNullOrEmpty(TbSearchInsertParameter.Text))
                {
                    foreach (var parameter in context.FormulaHighlightingDefinition.Parameters)
                    {
                        parameter.IsVisible = true;
                    }
                }
                else
                {
                    foreach (var parameter in context.FormulaHighlightingDefinition.Parameters)
                    {
                        parameter.IsVisible = parameter.Name.IndexOf(
                            TbSearchInsertParameter.Text,
                            StringComparison.OrdinalIgnoreCase) > -1;
                    }
                }
            }
        }

        private void BtInsertFunction_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertFunction.IsOpen = !PopupInsertFunction.IsOpen;
        }

        private void LbInsertFunction_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var functionName = LbInsertFunction.SelectedItem?.ToString();
            if (!string.IsNullOrEmpty(functionName))
            {
                // An opening parenthesis is appended, so a function named round is inserted as
                // "round(".
                FormulaControl.InsertOrReplaceText(functionName + "(", false);
                LbInsertFunction.SelectedItem = null;
            }

            PopupInsertFunction.IsOpen = false;
        }
    }
}
