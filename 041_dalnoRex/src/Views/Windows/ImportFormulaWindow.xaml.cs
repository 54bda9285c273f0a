/*
 * Dialog that lists a family's parameters grouped by their Group property so the user can pick one
 * whose formula is to be imported. The outcome is reported through DialogResult: true for accept
 * and false for cancel.
 */
namespace dalnoRex.Views.Windows
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Models.ParameterModels.Editor;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for ImportFormulaWindow.xaml
    /// </summary>
    public partial class ImportFormulaWindow 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportFormulaWindow"/> class.
        /// </summary>
        /// <param name="familyName">Family name</param>
        /// <param name="parameters">List of the parameters</param>
        public ImportFormulaWindow(string familyName, List<FamilyParameterWrapper> parameters)
        {
            InitializeComponent();
            Title = Language.GetItem("t189") + ": " + familyName;
            // With an empty list, only the no-parameters message is shown. The parameters argument
            // must not be null, because Count is read directly.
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
                // Wrapping the list in a ListCollectionView lets the grid group its rows by the
                // property named in the PropertyGroupDescription.
                var cvs = new ListCollectionView(parameters);
                        cvs.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                        DgParameters.ItemsSource = cvs;
            }
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void DgParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgParameters.SelectedItem is FamilyParameterWrapper f)
            {
                // Accept is enabled only for a selected parameter with a non-empty formula. When
                // there is no selection, Accept is disabled and the label shows with nothing after
                // it.
                BtAccept.IsEnabled = !string.IsNullOrEmpty(f.Value.Formula);
                TbImportedFormula.Text = Language.GetItem("t189") + ": " + f.Value.Formula;
            }
            else
            {
                BtAccept.IsEnabled = false;
                TbImportedFormula.Text = Language.GetItem("t189") + ":";
            }
        }
    }
}
