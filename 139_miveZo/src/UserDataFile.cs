/*
 * Keeps the user's saved specification tables in one XML file under the user data directory, with
 * a root element UserSpecifications holding Specification elements, each identified by the pair of
 * its Name and DwgId attributes and holding one child per converted specification item.
 * LoadOnStartup must run first: it sets the file path and loads the document that every other
 * member reads through the shared static fields, so calling them earlier fails on a null document.
 * Editing methods change the in-memory document and then write it back with Save, while the query
 * methods only read the in-memory copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModPlusAPI;
using miveZo.Models;
using mpProductInt.Specification;

namespace miveZo
{
    public static class UserDataFile
    {
        /// <summary>
        /// Localization key used to look up the comment text written into a newly created file.
        /// </summary>
        private static readonly string LangItem = ModPlusConnector.Instance.Name;
        // Пользовательский файл с данными по таблицам спецификаций текущих чертежей

        private static XDocument _userDataFileXml;
        /// <summary>
        /// Full path of the data file, set only by LoadOnStartup and reused by every Save.
        /// </summary>
        private static string _fileName;

        public static void LoadOnStartup()
        {
            // The file name is fixed, so every drawing's specifications share this one file.
            _fileName = Path.Combine(Constants.UserDataDirectory, "Specifications.xml");
            // The file is created before loading so that Load always finds a document with the
            // expected root element.
            if (!File.Exists(_fileName))
                CreateUserDataFile();

            _userDataFileXml = XDocument.Load(_fileName);
        }

        /// <summary>
        /// Writes a fresh file containing a localized comment and an empty UserSpecifications root,
        /// so later lookups of the root succeed.
        /// </summary>
        private static void CreateUserDataFile()
        {
            var xd = new XDocument();
            var xc = new XComment(Language.GetItem(LangItem, "k10"));
            xd.Add(xc);
            var xel = new XElement("UserSpecifications");
            xd.Add(xel);
            xd.Save(_fileName);
        }

        /// <summary>
        /// Сохранить файл
        /// </summary>
        public static void Save()
        {
            _userDataFileXml.Save(_fileName);
        }

        /// <summary>
        /// Получить uniqueId по которым есть спецификации
        /// </summary>
        public static List<string> GetDwgIds()
        {
            // A DwgId appears once per specification, so a drawing with two specifications is
            // listed twice, and elements without a DwgId attribute are skipped.
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement != null)
                return specificationsElement.Elements("Specification")
                    .Select(specificationElement => specificationElement.Attribute("DwgId"))
                    .Where(idAtr => idAtr != null).Select(idAtr => idAtr.Value).ToList();

            // A document without the root element yields an empty list rather than null.
            return new List<string>();
        }

        /// <summary>
        /// Количество спецификаций в файле данных чертежей
        /// </summary>
        /// <returns></returns>
        public static int SpecificationsCount()
        {
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            return specificationsElement != null ? specificationsElement.Elements("Specification").Count() : 0;
        }

        /// <summary>
        /// Inserts or replaces the specification keyed by name and dwgId, then saves the file at
        /// once. When the key exists, the first matching element keeps its attributes and only its
        /// children are replaced. Otherwise a new element is appended. If the root element is
        /// missing, nothing is changed or saved.
        /// </summary>
        public static void AddOrSaveSpecificationToUserData(
            string name,
            string dwgId,
            ICollection<SpecificationItem> specificationItems)
        {
            // Получаем главный элемент
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement == null)
                return;

            var find = false;

            // Перебираем на предмет совпадения имени и уникального id чертежа
            foreach (var specificationElement in specificationsElement.Elements("Specification"))
            {
                // A missing attribute gives null through the null-conditional operator, so such an
                // element matches only a null argument.
                if (specificationElement.Attribute("Name")?.Value == name
                    && specificationElement.Attribute("DwgId")?.Value == dwgId)
                {
                    // Очищаем
                    specificationElement.Elements().Remove();

                    // Добавляем в найденную спецификацию
                    foreach (var specificationItem in specificationItems)
                    {
                        // Items are written in the order the collection enumerates them, and that
                        // order is kept in the file.
                        specificationElement.Add(ConvertingSpecificationToFromXml.ConvertToXml(specificationItem));
                    }

                    find = true;

                    // Only the first match is updated; any later element with the same key is left
                    // as it is.
                    break;
                }
            }

            // Reached without a match, including when the root has no Specification elements at
            // all.
            if (!find)
            {
                // Создаем спецификацию
                var specification = new XElement("Specification");
                specification.SetAttributeValue("Name", name);
                specification.SetAttributeValue("DwgId", dwgId);

                // Добавляем в созданную спецификацию
                foreach (var specificationItem in specificationItems)
                {
                    specification.Add(ConvertingSpecificationToFromXml.ConvertToXml(specificationItem));
                }


                // Добавляем в спецификации
                specificationsElement.Add(specification);
            }

            // Every call writes the whole document to disk, even when specificationItems is empty.
            Save();
        }

        /// <summary>
        /// Removes only the first element whose Name and DwgId both match, leaving the loop at
        /// once. The file is saved whenever the root exists, even if nothing matched.
        /// </summary>
        public static void RemoveSpecificationFromUserData(string name, string dwgId)
        {
            // Получаем главный элемент
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement != null)
            {
                // Перебираем на предмет совпадения имени и уникального id чертежа
                foreach (var specificationElement in specificationsElement.Elements("Specification"))
                {
                    if (specificationElement.Attribute("Name")?.Value == name
                        && specificationElement.Attribute("DwgId")?.Value == dwgId)
                    {
                        specificationElement.Remove();
                        break;
                    }
                }

                Save();
            }
        }

        /// <summary>
        /// Returns the first matching element, or null when there is no match or no root element.
        /// The element comes from the live document, so changes to it reach the file on the next
        /// Save.
        /// </summary>
        public static XElement GetSpecificationAsXElement(string name, string dwgId)
        {
            // Получаем главный элемент
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            return specificationsElement?.Elements("Specification")
                .FirstOrDefault(e => e.Attribute("Name")?.Value == name && e.Attribute("DwgId")?.Value == dwgId);
        }

        /// <summary>
        /// Получить список спецификаций пользователя
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SpecificationForComboBox> GetSpecificationsList()
        {
            // Iterator method: the document is read when the caller enumerates the result, not
            // when this is called. Elements lacking either attribute are skipped, and each entry
            // is marked as already saved.
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement != null)
                foreach (var element in specificationsElement.Elements("Specification"))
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

        /// <summary>
        /// Получить список спецификаций пользователя
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SpecificationForComboBox> GetSpecificationsList(string dwgId)
        {
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement != null)
                foreach (var element in specificationsElement.Elements("Specification"))
                {
                    var nameAttribute = element.Attribute("Name");
                    var dwgIdAttribute = element.Attribute("DwgId");

                    // Same as the overload above, but only entries for the given drawing are kept;
                    // the comparison is ordinal and case-sensitive.
                    if (nameAttribute != null && dwgIdAttribute != null && dwgIdAttribute.Value == dwgId)
                        yield return new SpecificationForComboBox(nameAttribute.Value, dwgIdAttribute.Value)
                        {
                            IsSaved = true
                        };
                }
        }

        /// <summary>
        /// Получить список спецификаций пользователя по ИД Чертежа
        /// </summary>
        /// <param name="dwgId"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetSpecificationsNamesByDwgId(string dwgId)
        {
            // Lazy like the list methods above, yielding only names of specifications that have
            // both attributes and the given DwgId.
            var specificationsElement = _userDataFileXml.Element("UserSpecifications");
            if (specificationsElement != null)
                foreach (var element in specificationsElement.Elements("Specification"))
                {
                    var nameAttribute = element.Attribute("Name");
                    var dwgIdAttribute = element.Attribute("DwgId");

                    if (nameAttribute != null && dwgIdAttribute != null && dwgIdAttribute.Value == dwgId)
                        yield return nameAttribute.Value;
                }
        }
    }
}
