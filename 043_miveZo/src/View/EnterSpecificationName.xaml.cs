/*
 * Dialog asking for a new specification name. Accept closes it only when the name is non-empty and
 * not already among the names passed in for the current drawing. Otherwise a localized message is
 * shown and the dialog stays open.
 */
using System.Windows;
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace miveZo.View
{
    public partial class EnterSpecificationName : ModPlusWindow
    {
        private readonly List<string> _specificationNamesOfCurrentDrawing;

        public EnterSpecificationName(List<string> specificationNamesOfCurrentDrawing)
        {
            InitializeComponent();
            this.Title = Language.GetItem("h36");
            _specificationNamesOfCurrentDrawing = specificationNamesOfCurrentDrawing;
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            // A name made only of spaces passes this check.
            if (string.IsNullOrEmpty(TbSpecificationName.Text))
            {
                MessageBox.Show($"{Language.GetItem("h37")}!");
                return;
            }

            // The comparison is exact and case-sensitive, so a name that differs only in case is
            // accepted.
            if (_specificationNamesOfCurrentDrawing.Contains(TbSpecificationName.Text))
            {
                MessageBox.Show(Language.GetItem("h38"));
                return;
            }

            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
