/*
 * Dialog for adding or editing a note: the constructor fills the section list, selection and note
 * text, and OK closes it with a true result. Section and text changes both rerun one check that
 * enables OK unless no section is selected and the section text box is empty.
 */
namespace BelroLia
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using BelroLia.Models;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Логика взаимодействия для AddOrEditNoteWindow.xaml
    /// </summary>
    public partial class AddOrEditNoteWindow : ModPlusWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AddOrEditNoteWindow"/> 
        /// </summary>
        /// <param name="sections">Перечень разделов</param>
        /// <param name="selectedSection">Выбранный раздел</param>
        /// <param name="existNote">Существующая заметка</param>
        public AddOrEditNoteWindow(IEnumerable<Section> sections, Section selectedSection, Note? existNote)
        {
            InitializeComponent();
            // The title resource key depends only on whether an existing note was passed.
            Title = ModPlusAPI.Language.GetItem("NotesCore", existNote == null ? "h32" : "h36");
            CbSection.ItemsSource = sections;
            CbSection.SelectedItem = selectedSection;
            // A null note gives an empty text box.
            TbNewNote.Text = existNote?.Content ?? string.Empty;
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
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
            // Example: SelectedIndex -1 with empty text disables OK, while any selection or any
            // text enables it.
            if (CbSection.SelectedIndex == -1 && string.IsNullOrEmpty(TbNewSection.Text))
                BtOk.IsEnabled = false;
            else
                BtOk.IsEnabled = true;
        }
    }
}
