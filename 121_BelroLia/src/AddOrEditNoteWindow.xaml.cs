using System.Collections.Generic;
using System.Windows;
using BelroLia.Models;
using ModPlusStyle.Controls;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelroLia
{
    /// <summary>
    /// Окно добавления и редактирования заметки
    /// </summary>
    public partial class AddOrEditNoteWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AddOrEditNoteWindow"/>
        /// Окно добавления или редактирования заметки
        /// </summary>
        /// <param name="sections">Все секции</param>
        /// <param name="selectedSection">Выбранная секция</param>
        /// <param name="existNote">Редактируемая заметка, если null, то добавляется новая заметка</param>
        public AddOrEditNoteWindow(IEnumerable<Section> sections, Section selectedSection, Note existNote)
        {
            InitializeComponent();
            // The title key depends on the mode: a null note means adding, otherwise editing.
            Title = ModPlusAPI.Language.GetItem("NotesCore", existNote == null ? "h32" : "h36");
            CbSection.ItemsSource = sections;
            // Assigning a different item raises SelectionChanged, which recalculates whether OK is
            // enabled.
            CbSection.SelectedItem = selectedSection;
            // A null note leaves the note text empty instead of null.
            TbNewNote.Text = existNote?.Content ?? string.Empty;
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and returns true to the caller.
            DialogResult = true;
        }

        private void CbSection_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ChangeAcceptButtonIsEnabled();
        }

        private void TbNewSection_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ChangeAcceptButtonIsEnabled();
        }

        private void ChangeAcceptButtonIsEnabled()
        {
            // OK stays disabled only when no section is selected and the new name is empty;
            // whitespace-only text still counts as a name.
            if (CbSection.SelectedIndex == -1 && string.IsNullOrEmpty(TbNewSection.Text))
                BtOk.IsEnabled = false;
            else
                BtOk.IsEnabled = true;
        }
    }
}
