using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelroLia.Models;
using ModPlusAPI;

namespace BelroLia
{
    /// <summary>
    /// Заметки окна заметок: стандартные (файл в папке ModPlus, только чтение) и пользовательские (файл,
    /// выбранный пользователем) по разделам; поиск, добавление, изменение, удаление и хранение.
    /// Файл заметок - XML <c>&lt;Notes&gt;&lt;Section Name="..."&gt;&lt;Note&gt;Текст&lt;/Note&gt;&lt;/Section&gt;&lt;/Notes&gt;</c>
    /// </summary>
    internal class NotesService
    {
        /// <summary>
        /// Раздел и имя настройки пути к файлу пользовательских заметок. Путь общий для плагинов заметок
        /// всех программ
        /// </summary>
        internal const string UserNotesFileSettingsSection = "mpNotes";
        internal const string UserNotesFileSettingName = "path";

        private string _searchText;

        /// <summary>
        /// Разделы стандартных заметок
        /// </summary>
        public ObservableCollection<Section> BaseSections { get; } = new ObservableCollection<Section>();

        /// <summary>
        /// Разделы пользовательских заметок
        /// </summary>
        public ObservableCollection<Section> UserSections { get; } = new ObservableCollection<Section>();

        /// <summary>
        /// Файл стандартных заметок: папка Notes в папке ModPlus, файл по имени текущего языка
        /// </summary>
        public string BaseNotesFile =>
            Path.Combine(Constants.CurrentDirectory, "Notes", Language.CurrentLanguageName + ".xml");

        /// <summary>
        /// Файл пользовательских заметок. Пустая строка - файл не выбран
        /// </summary>
        public string UserNotesFile
        {
            get => UserConfigFile.GetValue(UserNotesFileSettingsSection, UserNotesFileSettingName);
            set => UserConfigFile.SetValue(UserNotesFileSettingsSection, UserNotesFileSettingName, value, true);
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
                _searchText = value;
                ApplySearch();
            }
        }

        /// <summary>
        /// Прочитать стандартные заметки
        /// </summary>
        public void LoadBaseNotes()
        {
            BaseSections.Clear();
            Load(BaseNotesFile, BaseSections);
            ApplySearch();
        }

        /// <summary>
        /// Прочитать пользовательские заметки
        /// </summary>
        public void LoadUserNotes()
        {
            UserSections.Clear();
            Load(UserNotesFile, UserSections);
            ApplySearch();
        }

        /// <summary>
        /// Добавить пользовательскую заметку в раздел (раздел создается, если его нет) и сохранить файл.
        /// Пустая заметка не добавляется
        /// </summary>
        /// <param name="sectionName">Имя раздела</param>
        /// <param name="content">Текст заметки</param>
        public void AddUserNote(string sectionName, string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return;

            GetOrAddSection(UserSections, sectionName).Notes.AddSorted(new Note { Content = content }, new NoteComparer());
            SaveUserNotes();
        }

        /// <summary>
        /// Изменить текст пользовательской заметки и ее раздел и сохранить файл. Опустевший раздел удаляется
        /// </summary>
        /// <param name="note">Заметка</param>
        /// <param name="sectionName">Имя раздела</param>
        /// <param name="content">Новый текст заметки</param>
        public void EditUserNote(Note note, string sectionName, string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return;

            // The note is taken out and put back, so it keeps the order of its (maybe new) section.
            RemoveUserNote(note);
            note.Content = content;
            GetOrAddSection(UserSections, sectionName).Notes.AddSorted(note, new NoteComparer());
            SaveUserNotes();
        }

        /// <summary>
        /// Удалить выбранные пользовательские заметки и сохранить файл. Опустевшие разделы удаляются
        /// </summary>
        public void DeleteSelectedUserNotes()
        {
            var notes = GetSelectedNotes(UserSections).ToList();
            if (notes.Count == 0)
                return;

            foreach (var note in notes)
                RemoveUserNote(note);
            SaveUserNotes();
        }

        /// <summary>
        /// Выбранные видимые заметки разделов в порядке разделов
        /// </summary>
        /// <param name="sections">Разделы</param>
        public IEnumerable<Note> GetSelectedNotes(IEnumerable<Section> sections)
        {
            return sections.Where(s => s.IsVisible).SelectMany(s => s.Notes).Where(n => n.IsSelected && n.IsVisible);
        }

        /// <summary>
        /// Текст выбранных видимых заметок (сначала стандартных, затем пользовательских), каждая заметка
        /// с новой строки
        /// </summary>
        public string GetSelectedNotesContent()
        {
            return string.Join(
                Environment.NewLine,
                GetSelectedNotes(BaseSections).Concat(GetSelectedNotes(UserSections)).Select(n => n.Content));
        }

        private void SaveUserNotes()
        {
            ApplySearch();

            var fileName = UserNotesFile;
            if (string.IsNullOrEmpty(fileName))
                return;

            var root = new XElement(
                "Notes",
                UserSections.Select(s => new XElement(
                    "Section",
                    new XAttribute("Name", Utils.SanitizeForXml(s.Name)),
                    s.Notes.Select(n => new XElement("Note", Utils.SanitizeForXml(n.Content))))));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            root.Save(fileName);
        }

        private static void Load(string fileName, ObservableCollection<Section> sections)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;

            foreach (var sectionElement in XElement.Load(fileName).Elements("Section"))
            {
                var section = GetOrAddSection(sections, sectionElement.Attribute("Name")?.Value ?? string.Empty);
                foreach (var noteElement in sectionElement.Elements("Note"))
                {
                    // The reader turns every line break into "\n"; the add-ins split a note into lines by
                    // the system's line break, so it is given back.
                    var content = noteElement.Value.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                    section.Notes.AddSorted(new Note { Content = content }, new NoteComparer());
                }
            }
        }

        private static Section GetOrAddSection(ObservableCollection<Section> sections, string name)
        {
            var section = sections.FirstOrDefault(s => s.Name == name);
            if (section != null)
                return section;

            section = new Section(name);
            sections.AddSorted(section, new SectionComparer());
            return section;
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
    }
}
