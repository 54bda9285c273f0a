using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BelroLia.Models;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

namespace BelroLia
{
    /// <summary>
    /// Базовая модель представления окна заметок плагинов заметок. Заметки ведет <see cref="NotesService"/>,
    /// работу с текстом документа - модель представления плагина
    /// </summary>
    public abstract class BaseNotesViewModel : ObservableObject
    {
        private readonly ModPlusWindow _parentWindow;
        private readonly NotesService _notes = new NotesService();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseNotesViewModel"/>
        /// </summary>
        /// <param name="parentWindow">Окно плагина</param>
        protected BaseNotesViewModel(ModPlusWindow parentWindow)
        {
            _parentWindow = parentWindow;
        }

        /// <summary>
        /// Разделы стандартных заметок
        /// </summary>
        public ObservableCollection<Section> BaseSections => _notes.BaseSections;

        /// <summary>
        /// Разделы пользовательских заметок
        /// </summary>
        public ObservableCollection<Section> UserSections => _notes.UserSections;

        /// <summary>
        /// Показывать кнопку "Вставить в качестве нового текста"
        /// </summary>
        public bool ShowInsertButton { get; set; } = true;

        /// <summary>
        /// Показывать кнопку "Добавить в существующий текст"
        /// </summary>
        public bool ShowAddToExistButton { get; set; } = true;

        /// <summary>
        /// Показывать кнопку "Заменить существующий текст"
        /// </summary>
        public bool ShowReplaceInExistButton { get; set; }

        /// <summary>
        /// Файл пользовательских заметок. При смене файла пользовательские заметки читаются из нового файла
        /// </summary>
        public string UserNotesFile
        {
            get => _notes.UserNotesFile;
            set
            {
                _notes.UserNotesFile = value;
                OnPropertyChanged();
                LoadUserNotes();
            }
        }

        /// <summary>
        /// Строка поиска заметок
        /// </summary>
        public string SearchText
        {
            get => _notes.SearchText;
            set
            {
                if (_notes.SearchText == value)
                    return;
                _notes.SearchText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пользовательские заметки - событие при двойном нажатии мыши
        /// </summary>
        public abstract ICommand UserNotesDoubleClick { get; }

        /// <summary>
        /// Стандартные заметки - событие при двойном нажатии мыши
        /// </summary>
        public abstract ICommand BaseNotesDoubleClick { get; }

        /// <summary>
        /// Добавить пользовательскую заметку
        /// </summary>
        public ICommand AddNewUserNoteCommand => new RelayCommand(() => AddNewUserNote(string.Empty));

        /// <summary>
        /// Добавить пользовательскую заметку из текста, выбранного в документе
        /// </summary>
        public ICommand AddNewUserNoteFromExistTextCommand =>
            new RelayCommand(() => AddNewUserNoteFromExistText(GetNoteFromExistTextObject()));

        /// <summary>
        /// Изменить выбранную пользовательскую заметку
        /// </summary>
        public ICommand EditSelectedUserNoteCommand => new RelayCommand(() =>
        {
            try
            {
                var note = _notes.GetSelectedNotes(UserSections).FirstOrDefault();
                if (note != null && ShowNoteWindow(note, note.Content, out var sectionName, out var content))
                    _notes.EditUserNote(note, sectionName, content);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <summary>
        /// Удалить выбранные пользовательские заметки
        /// </summary>
        public ICommand DeleteSelectedUserNotesCommand => new RelayCommand(() =>
        {
            try
            {
                _notes.DeleteSelectedUserNotes();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <summary>
        /// Вставить выбранные заметки в качестве нового текста
        /// </summary>
        public ICommand InsertAsNewTextCommand => new RelayCommand(() => InsertAsNewText(GetSelectedNotesContent()));

        /// <summary>
        /// Добавить выбранные заметки в существующий текст
        /// </summary>
        public ICommand AddToExistTextCommand => new RelayCommand(() => AddToExistText(GetSelectedNotesContent()));

        /// <summary>
        /// Заменить существующий текст выбранными заметками
        /// </summary>
        public ICommand ReplaceInExistTextCommand => new RelayCommand(() => ReplaceInExistText(GetSelectedNotesContent()));

        /// <summary>
        /// Выбрать файл пользовательских заметок
        /// </summary>
        public ICommand BrowseUserNotesFileCommand => new RelayCommand(() => BrowseUserNotesFile());

        /// <summary>
        /// Загрузка стандартных и пользовательских заметок
        /// </summary>
        public void LoadNotes()
        {
            try
            {
                _notes.LoadBaseNotes();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            LoadUserNotes();
        }

        /// <summary>
        /// Добавить пользовательскую заметку с указанным текстом: в окне заметки выбирается раздел и может
        /// быть изменен текст
        /// </summary>
        /// <param name="text">Текст заметки</param>
        public void AddNewUserNoteFromExistText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                AddNewUserNote(text);
        }

        /// <summary>
        /// Текст выбранных заметок, каждая заметка с новой строки
        /// </summary>
        public string GetSelectedNotesContent() => _notes.GetSelectedNotesContent();

        /// <summary>
        /// Получить текст заметки из текстового объекта документа. Пустая строка - текст не получен
        /// </summary>
        public abstract string GetNoteFromExistTextObject();

        /// <summary>
        /// Вставить заметку в документ в качестве нового текста
        /// </summary>
        /// <param name="note">Текст заметки</param>
        public abstract void InsertAsNewText(string note);

        /// <summary>
        /// Добавить заметку в конец существующего текста
        /// </summary>
        /// <param name="note">Текст заметки</param>
        public abstract void AddToExistText(string note);

        /// <summary>
        /// Заменить существующий текст заметкой
        /// </summary>
        /// <param name="note">Текст заметки</param>
        public abstract void ReplaceInExistText(string note);

        private void AddNewUserNote(string text)
        {
            try
            {
                // A note is stored at once, so the user names the file first if none is chosen yet.
                if ((!string.IsNullOrEmpty(UserNotesFile) || BrowseUserNotesFile()) &&
                    ShowNoteWindow(null, text, out var sectionName, out var content))
                    _notes.AddUserNote(sectionName, content);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private void LoadUserNotes()
        {
            try
            {
                _notes.LoadUserNotes();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Выбор файла пользовательских заметок: существующего (заметки читаются из него) или нового
        /// </summary>
        /// <returns>True - файл выбран</returns>
        private bool BrowseUserNotesFile()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "XML|*.xml",
                DefaultExt = ".xml",
                OverwritePrompt = false,
                FileName = UserNotesFile
            };
            if (dialog.ShowDialog(_parentWindow) != true)
                return false;

            UserNotesFile = dialog.FileName;
            return true;
        }

        /// <summary>
        /// Окно заметки. Раздел - новое имя, если оно введено, иначе выбранный раздел
        /// </summary>
        private bool ShowNoteWindow(Note existNote, string text, out string sectionName, out string content)
        {
            sectionName = null;
            content = null;
            var selectedSection = existNote != null
                ? UserSections.FirstOrDefault(s => s.Notes.Contains(existNote))
                : UserSections.FirstOrDefault(s => _notes.GetSelectedNotes(new[] { s }).Any());
            var window = new AddOrEditNoteWindow(UserSections, selectedSection, existNote)
            {
                Owner = _parentWindow
            };
            window.TbNewNote.Text = text;
            if (window.ShowDialog() != true)
                return false;

            sectionName = !string.IsNullOrEmpty(window.TbNewSection.Text)
                ? window.TbNewSection.Text
                : ((Section)window.CbSection.SelectedItem).Name;
            content = window.TbNewNote.Text;
            return true;
        }
    }
}
