/*
 * Dialog for picking a subsection name. On load it fills the list with seven localized entries,
 * copies the chosen entry into the text box, and closes with DialogResult true or false from the
 * accept and cancel buttons.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusStyle.Controls;
using miveZo.Models;

namespace miveZo.View
{
    public partial class AddSubSection : ModPlusWindow
    {
        public AddSubSection()
        {
            InitializeComponent();
        }

        private void EditListNotShowing_OnLoaded(object sender, RoutedEventArgs e)
        {
            var items = new List<string>();
            // Keys s1 through s7 are looked up in order, giving seven entries.
            for (var i = 1; i <= 7; i++)
            {
                items.Add(Language.GetItem($"s{i}"));
            }

            LbSubsections.ItemsSource = items;
        }

        private void LbSubsections_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb != null)
            {
                // Clearing the selection leaves the text box with the last chosen text.
                if (lb.SelectedIndex == -1) return;
                TbSelectedSubSection.Text = lb.SelectedItem.ToString();
            }
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
