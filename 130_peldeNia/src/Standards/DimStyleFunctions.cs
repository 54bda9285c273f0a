/*
 * Reads and writes the DimStyles section of the user's standards file. Loading takes the section
 * from StandardsFunctions and turns each DimStyleItem element into a model. Saving turns the
 * deletable models back into elements and lets StandardsFunctions replace the whole section. Both
 * public entry points catch every exception and show it, so callers never receive an exception
 * from them.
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
    /// Функции размерных стилей
    /// </summary>
    public static class DimStyleFunctions
    {
        /// <summary>
        /// Размерные стили из файла стандартов пользователя
        /// </summary>
        public static List<DimStyleItem> GetListOfDimStyles()
        {
            try
            {
                var xDimStyles = StandardsFunctions.LoadSection("DimStyles");
                // A file without a DimStyles section gives an empty list, which callers can tell
                // apart from the null returned after an error.
                return xDimStyles is null ? new List<DimStyleItem>() : GetDimStyleItemsFromXElement(xDimStyles).ToList();
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                return null;
            }
        }

        /// <summary>
        /// Сохранение размерных стилей
        /// </summary>
        public static void SaveDimStylesToStorageFile(List<DimStyleItem> dimStyles)
        {
            try
            {
                // ToList runs the lazy element builder here, inside the try, so a failure while
                // building elements is caught before SaveSection opens the file.
                StandardsFunctions.SaveSection("DimStyles", GetDimStyleListXElements(dimStyles).ToList());
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Элементы XML размерных стилей, которые можно удалить; текстовый стиль вложен в стиль
        /// </summary>
        public static IEnumerable<XElement> GetDimStyleListXElements(List<DimStyleItem> dimStyles)
        {
            // Items with CanDelete false are left out, so only user-removable styles reach the
            // file; every item read back is marked deletable.
            foreach (var dimStyleItem in dimStyles.Where(s => s.CanDelete))
            {
                var element = new XElement("DimStyleItem");
                element.SetAttributeValue("Name", dimStyleItem.Name);
                element.SetAttributeValue("Selected", dimStyleItem.Selected);
                // The reader looks for the text style as a TextStyleTableRecord inside the
                // DimStyleTableRecord element, so whatever ToXml produces has to keep that
                // nesting.
                element.Add(dimStyleItem.DimStyle.ToXml(dimStyleItem.TextStyle));
                yield return element;
            }
        }

        /// <summary>
        /// Размерные стили из раздела DimStyles
        /// </summary>
        public static IEnumerable<DimStyleItem> GetDimStyleItemsFromXElement(XElement xDimStyles)
        {
            foreach (var element in xDimStyles.Elements("DimStyleItem"))
            {
                var dimStyleElement = element.Element("DimStyleTableRecord");
                // An item without a DimStyleTableRecord child is skipped instead of producing a
                // model with no style data.
                if (dimStyleElement is null)
                    continue;
                // The text style is optional: when it is absent, TextStyle stays null.
                var textStyleElement = dimStyleElement.Element("TextStyleTableRecord");
                // Selected is true only when the attribute parses as boolean true (case is
                // ignored): "True" gives true, while a missing attribute or "yes" gives false.
                yield return new DimStyleItem
                {
                    DimStyle = dimStyleElement.GetDimStyleData(),
                    TextStyle = textStyleElement?.GetTextStyleData(),
                    CanDelete = true,
                    Selected = bool.TryParse(element.Attribute("Selected")?.Value, out var b) && b
                };
            }
        }
    }
}
