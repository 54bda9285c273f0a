/*
 * Dialog for choosing a subsection name. On load, a list box is filled with seven localized names.
 * Picking one copies it into a text box, and the accept and cancel buttons close the dialog with a
 * true or false DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;

namespace miveZo.View
{
    /// <summary>
    /// Interaction logic for AddSubSection.xaml
    /// </summary>
    public partial class AddSubSection
    {
        public AddSubSection()
        {
            InitializeComponent();    
        }

        private void EditListNotShowing_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Добавляем список подразделов
            var lSubsections = new List<string>();
            // Keys s1 through s7 give the seven fixed subsection names, in that order.
            for (var i = 1; i <= 7; i++)
            {
                lSubsections.Add(Language.GetItem($"s{i}"));
            }
            LbSubsections.ItemsSource = lSubsections;
        }

        private void LbSubsections_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox lb)
            {
                // Если элемент выбран, подставляем его в текстовое поле
                if (lb.SelectedIndex != -1)
                    TbSelectedSubSection.Text = lb.SelectedItem.ToString();
            }
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            // In a window opened with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
