/*
 * Reads and writes the MLeaderStyles section of the user's standards file. Each MLeaderStyleItem
 * element carries the item's name and selection flag, plus an MLeaderStyle child that may hold its
 * text style as a TextStyleTableRecord. Loading skips items without a style child. Saving writes
 * only deletable items and replaces the whole section through StandardsFunctions. Both entry
 * points show exceptions instead of throwing: loading gives null, and saving gives up quietly
 * after the message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ModPlusAPI.Windows;
using peldeNia.Models;
using peldeNia.Services;

namespace peldeNia.Standards
{
    /// <summary>
    /// Функции стилей мультивыносок
    /// </summary>
    public static class MLeaderStyleFunctions
    {
        /// <summary>
        /// Стили мультивыносок из файла стандартов пользователя
        /// </summary>
        public static List<MLeaderStyleItem> GetListOfMLeaderStyles()
        {
            try
            {
                var xMLeaderStyles = StandardsFunctions.LoadSection("MLeaderStyles");
                // No MLeaderStyles section gives an empty list; null is kept for the error path.
                return xMLeaderStyles is null ? new List<MLeaderStyleItem>() : GetMLeaderStyleItemsFromXElement(xMLeaderStyles).ToList();
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                return null;
            }
        }

        /// <summary>
        /// Сохранение стилей мультивыносок
        /// </summary>
        public static void SaveMLeaderStylesToStorageFile(List<MLeaderStyleItem> mLeaderStyles)
        {
            try
            {
                // ToList builds every element before SaveSection runs, so a serialization error
                // stops the save before the file is loaded.
                StandardsFunctions.SaveSection("MLeaderStyles", GetMLeaderStyleListXElements(mLeaderStyles).ToList());
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Элементы XML стилей мультивыносок, которые можно удалить; текстовый стиль вложен в стиль
        /// </summary>
        public static IEnumerable<XElement> GetMLeaderStyleListXElements(List<MLeaderStyleItem> mLeaderStyles)
        {
            // Only deletable items are saved, which matches the CanDelete = true set on every item
            // read back.
            foreach (var mLeaderStyleItem in mLeaderStyles.Where(s => s.CanDelete))
            {
                var element = new XElement("MLeaderStyleItem");
                element.SetAttributeValue("Name", mLeaderStyleItem.Name);
                element.SetAttributeValue("Selected", mLeaderStyleItem.Selected);
                // The text style is handed to ToXml together with the leader style, and the reader
                // expects it back as a TextStyleTableRecord child of the MLeaderStyle element.
                element.Add(mLeaderStyleItem.MLeaderStyle.ToXml(mLeaderStyleItem.TextStyle));
                yield return element;
            }
        }

        /// <summary>
        /// Стили мультивыносок из раздела MLeaderStyles
        /// </summary>
        public static IEnumerable<MLeaderStyleItem> GetMLeaderStyleItemsFromXElement(XElement xMLeaderStyles)
        {
            foreach (var element in xMLeaderStyles.Elements("MLeaderStyleItem"))
            {
                var mLeaderStyleElement = element.Element("MLeaderStyle");
                // Items lacking an MLeaderStyle child are skipped instead of yielding a model
                // without style data.
                if (mLeaderStyleElement is null)
                    continue;
                // A missing text style leaves TextStyle null rather than failing the item.
                var textStyleElement = mLeaderStyleElement.Element("TextStyleTableRecord");
                // Selected parses case-insensitively: "true" or "True" gives true, while an absent
                // attribute or any other text gives false.
                yield return new MLeaderStyleItem
                {
                    Name = element.Attribute("Name")?.Value,
                    MLeaderStyle = mLeaderStyleElement.GetMLeaderStyleData(),
                    TextStyle = textStyleElement?.GetTextStyleData(),
                    CanDelete = true,
                    Selected = bool.TryParse(element.Attribute("Selected")?.Value, out var b) && b
                };
            }
        }
    }
}
