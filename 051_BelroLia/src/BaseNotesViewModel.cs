using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using BelroLia.Models;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

namespace BelroLia
{
    /// <summary>
    /// Базовая модель представления окна заметок: стандартные и пользовательские заметки по разделам,
    /// поиск, добавление, изменение, удаление и хранение пользовательских заметок. Работу с текстом
    /// документа выполняет модель представления плагина
    /// </summary>
    public abstract class BaseNotesViewModel : ObservableObject
    {
        /// <summary>
        /// Раздел и имя настройки пути к файлу пользовательских заметок. Путь общий для плагинов заметок
        /// всех программ
        /// </summary>
        internal const string UserNotesFileSettingsSection = "mpNotes";
        internal const string UserNotesFileSettingName = "path";

        private readonly ModPlusWindow _parentWindow;
        private string _searchText;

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
        public ObservableCollection<Section> BaseSections { get; } = new ObservableCollection<Section>();

        /// <summary>
        /// Разделы пользовательских заметок
        /// </summary>
        public ObservableCollection<Section> UserSections { get; } = new ObservableCollection<Section>();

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
        /// Файл стандартных заметок: папка Notes в папке ModPlus, файл по имени текущего языка
        /// </summary>
        public string BaseNotesFile =>
            Path.Combine(Constants.CurrentDirectory, "Notes", Language.CurrentLanguageName + ".xml");

        /// <summary>
        /// Файл пользовательских заметок. При смене файла пользовательские заметки читаются из нового файла
        /// </summary>
        public string UserNotesFile
        {
            get => UserConfigFile.GetValue(UserNotesFileSettingsSection, UserNotesFileSettingName);
            set
            {
                UserConfigFile.SetValue(UserNotesFileSettingsSection, UserNotesFileSettingName, value, true);
                OnPropertyChanged();
                LoadUserNotes();
            }
        }

        /// <summary>
        /// Строка поиска: видны заметки, содержащие ее, и разделы, в имени которых она есть (со всеми
        /// заметками) или в которых есть видимые заметки
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value)
                    return;
                _searchText = value;
                OnPropertyChanged();
                ApplySearch();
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
        public ICommand AddNewUserNoteCommand => new RelayCommand(() =>
        {
            try
            {
                if (EnsureUserNotesFile() && ShowNoteWindow(null, string.Empty, out var sectionName, out var content))
                    AddUserNote(sectionName, content);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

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
                var note = GetSelectedNotes(UserSections).FirstOrDefault();
                if (note == null)
                    return;

                if (ShowNoteWindow(note, note.Content, out var sectionName, out var content))
                    EditUserNote(note, sectionName, content);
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
                DeleteSelectedUserNotes();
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
                BaseSections.Clear();
                NotesFile.Load(BaseNotesFile, BaseSections);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            LoadUserNotes();
        }

        /// <summary>
        /// Добавить пользовательскую заметку с указанным текстом: открывается окно заметки, в котором
        /// выбирается раздел и может быть изменен текст
        /// </summary>
        /// <param name="text">Текст заметки</param>
        public void AddNewUserNoteFromExistText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            try
            {
                if (EnsureUserNotesFile() && ShowNoteWindow(null, text, out var sectionName, out var content))
                    AddUserNote(sectionName, content);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Текст выбранных видимых заметок (сначала стандартных, затем пользовательских) в порядке
        /// разделов, каждая заметка с новой строки
        /// </summary>
        public string GetSelectedNotesContent()
        {
            return string.Join(
                Environment.NewLine,
                GetSelectedNotes(BaseSections).Concat(GetSelectedNotes(UserSections)).Select(n => n.Content));
        }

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

        /// <summary>
        /// Добавить пользовательскую заметку в раздел (раздел создается, если его нет) и сохранить файл.
        /// Пустая заметка не добавляется
        /// </summary>
        /// <param name="sectionName">Имя раздела</param>
        /// <param name="content">Текст заметки</param>
        internal void AddUserNote(string sectionName, string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return;

            NotesFile.GetOrAddSection(UserSections, sectionName)
                .Notes.AddSorted(new Note { Content = content }, new NoteComparer());
            SaveUserNotes();
        }

        /// <summary>
        /// Изменить текст пользовательской заметки и ее раздел и сохранить файл. Пустой раздел удаляется
        /// </summary>
        /// <param name="note">Заметка</param>
        /// <param name="sectionName">Имя раздела</param>
        /// <param name="content">Новый текст заметки</param>
        internal void EditUserNote(Note note, string sectionName, string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return;

            // The note is taken out and put back, so it keeps the order of its (maybe new) section.
            RemoveUserNote(note);
            note.Content = content;
            NotesFile.GetOrAddSection(UserSections, sectionName).Notes.AddSorted(note, new NoteComparer());
            SaveUserNotes();
        }

        /// <summary>
        /// Удалить выбранные видимые пользовательские заметки и сохранить файл. Пустые разделы удаляются
        /// </summary>
        internal void DeleteSelectedUserNotes()
        {
            var notes = GetSelectedNotes(UserSections).ToList();
            if (notes.Count == 0)
                return;

            foreach (var note in notes)
                RemoveUserNote(note);
            SaveUserNotes();
        }

        private void LoadUserNotes()
        {
            try
            {
                UserSections.Clear();
                NotesFile.Load(UserNotesFile, UserSections);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            ApplySearch();
        }

        private void SaveUserNotes()
        {
            ApplySearch();
            if (!string.IsNullOrEmpty(UserNotesFile))
                NotesFile.Save(UserNotesFile, UserSections);
        }

        /// <summary>
        /// Файл пользовательских заметок задан; если нет - пользователю предлагается выбрать его
        /// </summary>
        private bool EnsureUserNotesFile()
        {
            return !string.IsNullOrEmpty(UserNotesFile) || BrowseUserNotesFile();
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
                OverwritePrompt = false
            };
            if (!string.IsNullOrEmpty(UserNotesFile))
                dialog.FileName = UserNotesFile;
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
                : UserSections.FirstOrDefault(s => s.Notes.Any(n => n.IsSelected && n.IsVisible));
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

        private void RemoveUserNote(Note note)
        {
            var section = UserSections.FirstOrDefault(s => s.Notes.Contains(note));
            if (section == null)
                return;

            section.Notes.Remove(note);
            if (section.Notes.Count == 0)
                UserSections.Remove(section);
        }

        private void ApplySearch()
        {
            foreach (var section in BaseSections.Concat(UserSections))
            {
                var sectionMatches = Contains(section.Name);
                foreach (var note in section.Notes)
                    note.IsVisible = sectionMatches || Contains(note.Content);
                section.IsVisible = section.Notes.Any(n => n.IsVisible);
            }
        }

        private bool Contains(string text)
        {
            return string.IsNullOrEmpty(SearchText) ||
                   (text ?? string.Empty).IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static IEnumerable<Note> GetSelectedNotes(IEnumerable<Section> sections)
        {
            return sections.Where(s => s.IsVisible).SelectMany(s => s.Notes).Where(n => n.IsSelected && n.IsVisible);
        }
    }
}
