/*
 * Manages the user's standards XML file: a ModPlusStandards root with one section per kind, namely
 * Layers, TextStyles, DimStyles and MLeaderStyles. StorageFileName makes sure the file exists
 * before it is read. LoadSection and SaveSection each reload the whole file and act on one named
 * section, so a save by one helper keeps the other sections as they are on disk.
 * SaveStandardsToFile writes a separate export file that holds all four sections.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ModPlusAPI;
using ModPlusAPI.Windows;
using peldeNia.Models;

namespace peldeNia.Standards
{
    /// <summary>
    /// Файл стандартов
    /// </summary>
    public static class StandardsFunctions
    {
        /// <summary>
        /// Корневой элемент файла стандартов
        /// </summary>
        public const string RootName = "ModPlusStandards";

        /// <summary>
        /// Файл, в котором хранятся стандарты пользователя. Создается пустым, если его нет
        /// </summary>
        public static string StorageFileName
        {
            get
            {
                // The path is built again on every read; it is not cached.
                var fileName = Path.Combine(Constants.UserDataDirectory, "peldeNia.xml");
                // On first use, the directory and a file holding only an empty root are created,
                // so the later XElement.Load has a file to read.
                if (!File.Exists(fileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    new XElement(RootName).Save(fileName);
                }

                return fileName;
            }
        }

        /// <summary>
        /// Сохранение стандартов в файл (экспорт). Сохраняются только элементы, которые можно удалить
        /// </summary>
        public static void SaveStandardsToFile(
            List<LayersList> layersLists,
            List<TextStyleItem> textStyles,
            List<DimStyleItem> dimStyles,
            List<MLeaderStyleItem> mLeaderStyles,
            string fileName)
        {
            try
            {
                // Each helper yields only deletable items, so the export holds user-made standards
                // only; the lazy builders run while the XElement is constructed, inside this try.
                new XElement(
                        RootName,
                        new XElement("Layers", LayersFunctions.GetLayersListXElements(layersLists)),
                        new XElement("TextStyles", TextStyleFunctions.GetTextStyleListXElements(textStyles)),
                        new XElement("DimStyles", DimStyleFunctions.GetDimStyleListXElements(dimStyles)),
                        new XElement("MLeaderStyles", MLeaderStyleFunctions.GetMLeaderStyleListXElements(mLeaderStyles)))
                    .Save(fileName);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Заменить раздел файла стандартов пользователя
        /// </summary>
        internal static void SaveSection(string sectionName, IEnumerable<XElement> items)
        {
            // Reading StorageFileName here may create the file; the path is read again for the
            // save below.
            var standardsXml = XElement.Load(StorageFileName);
            var section = standardsXml.Element(sectionName);
            if (section is null)
            {
                section = new XElement(sectionName);
                standardsXml.Add(section);
            }
            else
            {
                // RemoveAll drops both the child elements and the attributes of the existing
                // section, so the section is replaced rather than merged.
                section.RemoveAll();
            }

            section.Add(items);
            // The whole file is written back once, after the section has been rebuilt in memory.
            standardsXml.Save(StorageFileName);
        }

        /// <summary>
        /// Раздел файла стандартов пользователя или null
        /// </summary>
        internal static XElement LoadSection(string sectionName)
        {
            // Returns null when the root has no element with this name; read or parse errors reach
            // the caller, and the shown section helpers show them and return null.
            return XElement.Load(StorageFileName).Element(sectionName);
        }
    }
}
