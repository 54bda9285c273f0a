/*
 * Modal dialog for picking one of the given Revit area schemes. It preselects the first scheme and
 * reports the choice through DialogResult: true on Accept, false on Cancel.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;

namespace RenbeRia.View.Internal
{
    /// <summary>Interaction logic for SelectAreaSchemeWindow.xaml</summary>
    internal partial class SelectAreaSchemeWindow
    {
        /// <summary>Initializes a new instance of the <see cref="SelectAreaSchemeWindow" /> class.</summary>
        /// <param name="schemes">The schemes.</param>
        public SelectAreaSchemeWindow(List<AreaScheme> schemes)
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetCommonItem("type");
            CbSchemes.ItemsSource = schemes;
            // Preselects the first scheme so that Accept yields a choice without the user opening
            // the list.
            CbSchemes.SelectedIndex = 0;
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
