using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelroLia.Models;

namespace BelroLia
{
    /// <summary>
    /// Файл заметок: разделы с заметками в XML
    /// <c>&lt;Notes&gt;&lt;Section Name="..."&gt;&lt;Note&gt;Текст&lt;/Note&gt;&lt;/Section&gt;&lt;/Notes&gt;</c>
    /// </summary>
    internal static class NotesFile
    {
        /// <summary>
        /// Читает разделы файла в коллекцию, упорядочивая разделы и заметки. Если файла нет - ничего не добавляется
        /// </summary>
        /// <param name="fileName">Файл заметок</param>
        /// <param name="sections">Коллекция разделов</param>
        internal static void Load(string fileName, ObservableCollection<Section> sections)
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

        /// <summary>
        /// Записывает разделы в файл, создавая его папку при необходимости
        /// </summary>
        /// <param name="fileName">Файл заметок</param>
        /// <param name="sections">Разделы</param>
        internal static void Save(string fileName, IEnumerable<Section> sections)
        {
            var root = new XElement(
                "Notes",
                sections.Select(s => new XElement(
                    "Section",
                    new XAttribute("Name", Utils.SanitizeForXml(s.Name)),
                    s.Notes.Select(n => new XElement("Note", Utils.SanitizeForXml(n.Content))))));

            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            root.Save(fileName);
        }

        /// <summary>
        /// Раздел с указанным именем; если его нет - новый раздел, добавленный по порядку
        /// </summary>
        /// <param name="sections">Коллекция разделов</param>
        /// <param name="name">Имя раздела</param>
        internal static Section GetOrAddSection(ObservableCollection<Section> sections, string name)
        {
            var section = sections.FirstOrDefault(s => s.Name == name);
            if (section != null)
                return section;

            section = new Section(name);
            sections.AddSorted(section, new SectionComparer());
            return section;
        }
    }
}
