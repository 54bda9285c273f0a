/*
 * Dialog for entering a note's text and choosing its section, either picked from the combo box or
 * typed as a new name; the change handlers disable OK whenever neither is given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelroLia.Models;
using ModPlusAPI;

namespace BelroLia
{
    public partial class AddOrEditNoteWindow
    {
        public AddOrEditNoteWindow(IEnumerable<Section> sections, Section selectedSection, Note? existNote)
        {
            InitializeComponent();
            // Adding and editing use different localization keys for the title, chosen by whether
            // existNote is null.
            Title = Language.GetItem("NotesCore", existNote == null ? "h32" : "h36");
            CbSection.ItemsSource = sections;
            CbSection.SelectedItem = selectedSection;

            TbNewNote.Text = existNote?.Content ?? string.Empty;
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void CbSection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeAcceptButtonIsEnabled();
        }

        private void TbNewSection_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeAcceptButtonIsEnabled();
        }

        private void ChangeAcceptButtonIsEnabled()
        {
            // SelectedIndex is -1 when no section is selected.
            if (CbSection.SelectedIndex == -1 &&
                string.IsNullOrEmpty(TbNewSection.Text))
                BtOk.IsEnabled = false;
            else
                BtOk.IsEnabled = true;
        }
    }
}
