/*
 * Dialog that asks for a new specification name. Accept closes it with a true DialogResult only
 * when the text is non-empty and not already one of the names passed in for the current drawing;
 * otherwise a localized message is shown and the dialog stays open.
 */
using System.Collections.Generic;
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace miveZo.View
{
    /// <summary>
    /// Interaction logic for EnterSpecificationName.xaml
    /// </summary>
    public partial class EnterSpecificationName
    {
        private readonly List<string> _specificationNamesOfCurrentDrawing;
        public EnterSpecificationName(List<string> specificationNamesOfCurrentDrawing)
        {
            InitializeComponent();
            Title = Language.GetItem("h36");
            _specificationNamesOfCurrentDrawing = specificationNamesOfCurrentDrawing;
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TbSpecificationName.Text))
            {
                MessageBox.Show(Language.GetItem("h37") + "!");
                return;
            }

            // List.Contains compares ordinally, so a name differing only in letter case is
            // accepted.
            if (_specificationNamesOfCurrentDrawing.Contains(TbSpecificationName.Text))
            {
                MessageBox.Show(Language.GetItem("h38"));
                return;
            }

            // Cancel and accept both close through DialogResult, so callers tell them apart only
            // by its value.
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
