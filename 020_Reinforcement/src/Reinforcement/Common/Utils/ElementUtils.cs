using Autodesk.Revit.DB;
using JetBrains.Annotations;
using Reinforcement.Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace Reinforcement.Common.Utils
{
    /// <summary>
    /// Инструментарий для работы с элементами
    /// </summary>
    public static class ElementUtils
    {
        /// <summary>
        /// Возвращает список ID элементов элементы которых еще не удалены
        /// </summary>
        [NotNull]
        public static List<ElementId> GetValidElementIds(
            [NotNull] Document doc,
            [NotNull] IEnumerable<IAdvancedElement> advancedElements)
        {
            // The hash set removes duplicate ids from the input.
            var hashSet = new HashSet<ElementId>();

            foreach (var advancedElement in advancedElements)
            {
                try
                {
                    // Lookup errors are swallowed, so an element that cannot be looked up is
                    // treated as deleted and left out.
                    if (doc.GetElement(advancedElement.Id) != null)
                        hashSet.Add(advancedElement.Id);
                }
                catch
                {
                    // ignored
                }
            }
            return hashSet.ToList();
        }

        /// <summary>
        /// Возвращает TRUE если элемент не удален
        /// </summary>
        public static bool ElementExists([NotNull] this IAdvancedElement advancedElement)
        {
            try
            {
                // Any exception, for example from an element whose document is gone, counts as not
                // existing.
                return advancedElement.Element.Document.GetElement(advancedElement.Id) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Возвращает TRUE если элемент не удален
        /// </summary>
        public static bool ElementExists([NotNull] this Element element)
        {
            try
            {
                return element.Document.GetElement(element.Id) != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
