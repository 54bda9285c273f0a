/*
 * Code-behind for the formula editor window. Two toggle buttons open popups that list parameters
 * and functions, and picking an entry inserts its text into the formula control and closes the
 * popup. A search box filters the parameter list by setting each parameter's IsVisible flag on the
 * EditFormulaContext held in DataContext.
 */
namespace dalnoRex.Views.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Models;
    using dalnoRex.ViewModels;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for EditFormulaWindow.xaml
    /// </summary>
    public partial class EditFormulaWindow 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditFormulaWindow"/> class.
        /// </summary>
        public EditFormulaWindow()
        {
            InitializeComponent();
        }

        private void BtInsertParameter_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertParameter.IsOpen = !PopupInsertParameter.IsOpen;
        }

        private void LbInsertParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LbInsertParameters.SelectedItem is FormulaEditParameter p)
            {
                FormulaControl.InsertOrReplaceText(p.Name, true);
                // Resetting the selection lets the same entry be picked again later. It raises
                // SelectionChanged once more with no item, and that call only closes the popup.
                LbInsertParameters.SelectedItem = null;
            }

            PopupInsertParameter.IsOpen = false;
        }

        private void TbSearchInsertParameter_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is EditFormulaContext fc)
            {
                // An empty search shows every parameter. Otherwise a parameter stays visible when
                // its name contains the text, ignoring case; for example, "wid" keeps "Width".
                if (string.IsNullOrEmpty(TbSearchInsertParameter.Text))
                {
                    foreach (FormulaEditParameter i in fc.FormulaHighlightingDefinition.Parameters)
                        i.IsVisible = true;
                }
                else
                {
                    foreach (FormulaEditParameter i in fc.FormulaHighlightingDefinition.Parameters)
                        i.IsVisible = i.Name.IndexOf(TbSearchInsertParameter.Text, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        }

        private void BtInsertFunction_OnClick(object sender, RoutedEventArgs e)
        {
            PopupInsertFunction.IsOpen = !PopupInsertFunction.IsOpen;
        }

        private void LbInsertFunction_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string item = LbInsertFunction.SelectedItem?.ToString();
            if (!string.IsNullOrEmpty(item))
            {
                // An opening parenthesis is appended, so an entry shown as "abs" inserts "abs(".
                FormulaControl.InsertOrReplaceText(item + "(", false);
                LbInsertFunction.SelectedItem = null;
            }

            PopupInsertFunction.IsOpen = false;
        }
    }
}
