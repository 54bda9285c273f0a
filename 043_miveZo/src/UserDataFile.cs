/*
 * Keeps a per-user XML file of saved specifications in the user data directory, held in memory as
 * one XDocument whose UserSpecifications root holds Specification elements with Name and DwgId
 * attributes and the XML of each specification item. LoadOnStartup has to run first, because it
 * sets the path and the document that every other method reads, and it creates the file when it is
 * absent. The query methods read only the in-memory document. AddOrSaveSpecificationToUserData and
 * RemoveSpecificationFromUserData change that document and then write the whole of it back through
 * Save. A specification is found by its name and DwgId together, so one name can appear under
 * several drawings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using mpProductInt.Specification;
using miveZo.Models;
using SpecificationItem = mpProductInt.Specification.SpecificationItem;

namespace miveZo
{
    public static class UserDataFile
    {
        /// <summary>
        /// In-memory copy of the file, null until LoadOnStartup assigns it.
        /// </summary>
        private static XDocument _userDataFileXml;
        private static string _fileName;

        public static void LoadOnStartup()
        {
            // The path is set here and not where the field is declared, so CreateUserDataFile and
            // Save depend on this call having run.
            _fileName = Path.Combine(Constants.UserDataDirectory, "Specifications.xml");
            if (!File.Exists(_fileName))
                CreateUserDataFile();
            // The file is loaded from disk in both cases, so a freshly created file is read back
            // rather than kept from CreateUserDataFile.
            _userDataFileXml = XDocument.Load(_fileName);
        }

        private static void CreateUserDataFile()
        {
            var xDocument = new XDocument();
            // The leading comment text is the localized item k10, looked up under this plugin's
            // name held in LangItem.
            var comment = new XComment(Language.GetItem(LangItem, "k10"));
            xDocument.Add(comment);
            var usersElement = new XElement("UserSpecifications");
            xDocument.Add(usersElement);
            // Only the comment and an empty root are written, and LoadOnStartup loads them right
            // after.
            xDocument.Save(_fileName);
        }

        public static void Save()
        {
            // Overwrites the whole file with the current in-memory document.
            _userDataFileXml.Save(_fileName);
        }

        /// <summary>
        /// Возвращает коллекцию ИД файлов спецификации
        /// </summary>
        public static List<string> GetDwgIds()
        {
            // A missing root gives an empty list, not null. Specification elements without DwgId
            // are skipped, and duplicates stay, so a drawing with two saved specifications is
            // listed twice.
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
                return userSpecificationsElement.Elements("Specification")
                    .Select(specificationElement => specificationElement.Attribute("DwgId"))
                    .Where(idAtr => idAtr != null)
                    .Select(idAtr => idAtr.Value)
                    .ToList();

            return new List<string>();
        }
        
        /// <summary>
        /// Количество сохраненных в пользовательском файле спецификаций для всех чертежей
        /// </summary>
        public static int SpecificationsCount()
        {
            // Counts every Specification element, including ones without Name or DwgId, which the
            // list methods below skip.
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
                return userSpecificationsElement.Elements("Specification").Count();

            return 0;
        }

        public static void AddOrSaveSpecificationToUserData(string name, string dwgId,
            ICollection<SpecificationItem> specificationItems)
        {
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            // Without a root element nothing is changed and the file is not saved.
            if (userSpecificationsElement == null) return;
            var exist = false;
            // перезапись если уже есть спецификация с таким именем и привязанная к этому же файлу
            foreach (var specificationElement in userSpecificationsElement.Elements("Specification"))
            {
                if (specificationElement.Attribute("Name")?.Value == name &&
                    specificationElement.Attribute("DwgId")?.Value == dwgId)
                {
                    // The old item children are cleared and replaced, while the element and its
                    // attributes stay in their place in the file.
                    specificationElement.Elements().Remove();
                    foreach (var specificationItem in specificationItems)
                    {
                        specificationElement.Add(specificationItem.ConvertToXml());
                    }

                    exist = true;
                    // Only the first match is rewritten.
                    break;
                }
            }

            // если нет спецификации с таким именем - добавить
            if (!exist)
            {
                // A new specification is appended after the existing ones.
                var xElementSpecification = new XElement("Specification");
                xElementSpecification.SetAttributeValue("Name", name);
                xElementSpecification.SetAttributeValue("DwgId", dwgId);
                foreach (var specificationItem in specificationItems)
                {
                    xElementSpecification.Add(specificationItem.ConvertToXml());
                }
                userSpecificationsElement.Add(xElementSpecification);
            }

            // Both branches write the file at once.
            Save();
        }

        public static void RemoveSpecificationFromUserData(string name, string dwgId)
        {
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
            {
                foreach (var xElement in userSpecificationsElement.Elements("Specification"))
                {
                    // Only the first element matching both name and DwgId is removed. If none
                    // matches, the file is still rewritten unchanged.
                    if (xElement.Attribute("Name")?.Value == name && xElement.Attribute("DwgId")?.Value == dwgId)
                    {
                        xElement.Remove();
                        break;
                    }
                }
                Save();
            }
        }

        public static XElement GetSpecificationAsXElement(string name, string dwgId)
        {
            // Returns null when the root is missing or no element matches both attributes. The
            // element returned is part of the in-memory document, so changing it changes what Save
            // writes.
            return _userDataFileXml.Element("UserSpecifications")
                ?.Elements("Specification")
                .FirstOrDefault(e => e.Attribute("Name")?.Value == name && e.Attribute("DwgId")?.Value == dwgId);
        }

        public static IEnumerable<SpecificationForComboBox> GetSpecificationsList()
        {
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
            {
                // As an iterator, this reads nothing until the result is enumerated. Elements
                // missing either attribute are skipped, and each item is marked IsSaved because it
                // comes from this file.
                foreach (var element in userSpecificationsElement.Elements("Specification"))
                {
                    var nameAttribute = element.Attribute("Name");
                    var dwgIdAttribute = element.Attribute("DwgId");
                    if (nameAttribute != null && dwgIdAttribute != null)
                        yield return new SpecificationForComboBox(nameAttribute.Value, dwgIdAttribute.Value)
                        {
                            IsSaved = true
                        };
                }
            }
        }

        /// <summary>
        /// Works like the overload above, but keeps only entries whose DwgId equals the given one
        /// by ordinal string comparison.
        /// </summary>
        public static IEnumerable<SpecificationForComboBox> GetSpecificationsList(string dwgId)
        {
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
            {
                foreach (var element in userSpecificationsElement.Elements("Specification"))
                {
                    var nameAttribute = element.Attribute("Name");
                    var dwgIdAttribute = element.Attribute("DwgId");
                    if (nameAttribute != null && dwgIdAttribute != null && dwgIdAttribute.Value == dwgId)
                        yield return new SpecificationForComboBox(nameAttribute.Value, dwgIdAttribute.Value)
                        {
                            IsSaved = true
                        };
                }
            }
        }

        /// <summary>
        /// Yields the names of specifications saved for the given drawing, in file order, skipping
        /// entries that lack either attribute.
        /// </summary>
        public static IEnumerable<string> GetSpecificationsNamesByDwgId(string dwgId)
        {
            var userSpecificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (userSpecificationsElement != null)
            {
                foreach (var element in userSpecificationsElement.Elements("Specification"))
                {
                    var nameAttribute = element.Attribute("Name");
                    var dwgIdAttribute = element.Attribute("DwgId");
                    if (nameAttribute != null && dwgIdAttribute != null && dwgIdAttribute.Value == dwgId)
                        yield return nameAttribute.Value;
                }
            }
        }

        /// <summary>
        /// Plugin name used as the localization section for the comment text in CreateUserDataFile.
        /// </summary>
        private static readonly string LangItem = ModPlusConnector.Instance.Name;
    }
}
