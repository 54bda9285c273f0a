/*
 * Keeps a list of element ids for each element and annotation type, stored as one comma-separated
 * string in an extension parameter named by the type's full name. Each change reads the whole
 * list, edits it in memory and writes all of it back, so the stored string is replaced rather than
 * appended to.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using elveRa.Utils;

namespace elveRa.Services
{
    /// <summary>
    /// Сервис хранения данных расширения
    /// </summary>
    public static class ExtensibleStorageService
    {
        public static void AddElementIdInExtStorage(
            this Element element,
            Enums.AnnotationType annotationType,
            ElementId elementId)
        {
            List<ElementId> elementIds = element.GetElementIdsInExtStorage(annotationType);
            // Adding an id that is already present leaves the list unchanged, but the list is
            // still written back.
            if (!elementIds.Contains(elementId))
                elementIds.Add(elementId);

            SetElementIdList(element, annotationType, elementIds);
        }

        public static void AddElementIdsCollectionInExtStorage(
            this Element element,
            Enums.AnnotationType annotationType,
            IEnumerable<ElementId> idsCollection)
        {
            List<ElementId> elementIds = element.GetElementIdsInExtStorage(annotationType);
            // Ids already stored are skipped, and so are duplicates within the input, because each
            // added id joins the list that later ones are checked against.
            foreach (ElementId id in idsCollection)
            {
                if (!elementIds.Contains(id))
                    elementIds.Add(id);
            }

            SetElementIdList(element, annotationType, elementIds);
        }

        public static void RemoveElementId(
            this Element element,
            Enums.AnnotationType annotationType,
            ElementId elementId)
        {
            List<ElementId> elementIds = element.GetElementIdsInExtStorage(annotationType);
            // Nothing is written when the id is absent, and only its first occurrence is removed.
            if (elementIds.Contains(elementId))
            {
                elementIds.Remove(elementId);
                SetElementIdList(element, annotationType, elementIds);
            }
        }

        private static void SetElementIdList(
            Element element,
            Enums.AnnotationType annotationType,
            List<ElementId> elementIds)
        {
            // For example, ids 101 and 205 are written as "101,205".
            string value = string.Join(",", elementIds.Select(id => id.ToString()));
            element.SetExtParameter(annotationType.GetFullName(), value);
        }

        public static List<ElementId> GetElementIdsInExtStorage(
            this Element element,
            Enums.AnnotationType annotationType)
        {
            string value = element.GetExtParameter(annotationType.GetFullName());
            if (string.IsNullOrEmpty(value)) return new List<ElementId>();

            // Empty entries are dropped and any entry that does not parse as a long is skipped, so
            // "101,,x,205" reads back as ids 101 and 205.
            string[] stringIds = value.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
            List<ElementId> result = new List<ElementId>();

            foreach (string t in stringIds)
            {
                if (long.TryParse(t, out long id))
                {
                    result.Add(new ElementId(id));
                }
            }

            return result;
        }

        public static void DeleteElementIdsInExtStorage(
            this Element element,
            Enums.AnnotationType annotationType)
        {
            element.DeleteExtParameter(annotationType.GetFullName());
        }
    }
}
