/*
 * Helpers that copy color fill schemes between Revit documents, find a scheme by name and
 * category, list the schemes applied to a view, compare two schemes' contents and overwrite a
 * target scheme with a source scheme's contents. Fill patterns are matched by name, not by id,
 * because ids differ between documents. ReplaceContent and CopyScheme change the target document,
 * which Revit allows only inside an open transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Копирование цветовых схем и замена их содержимого
    /// </summary>
    public static class ColorFillSchemeCopyHelper
    {
        /// <summary>
        /// Цветовая схема документа с заданными именем и категорией
        /// </summary>
        public static ColorFillScheme FindByNameAndCategory(Document document, string name, ElementId categoryId)
        {
            // The first match in collector order wins; null when the document has no such scheme.
            return new FilteredElementCollector(document)
                .OfClass(typeof(ColorFillScheme))
                .Cast<ColorFillScheme>()
                .FirstOrDefault(s => s.Name == name && s.CategoryId == categoryId);
        }

        /// <summary>
        /// Цветовые схемы, примененные на виде
        /// </summary>
        public static IEnumerable<ColorFillScheme> GetAppliedSchemes(View view)
        {
            // One scheme id is read per supported category; ids that do not resolve to a scheme
            // element are dropped by OfType.
            return view.SupportedColorFillCategoryIds()
                .Select(view.GetColorFillSchemeId)
                .Select(view.Document.GetElement)
                .OfType<ColorFillScheme>()
                .ToList();
        }

        /// <summary>
        /// Копирует цветовую схему в целевой документ
        /// </summary>
        public static ICollection<ElementId> CopyScheme(
            Document sourceDocument,
            ElementId schemeId,
            Document targetDocument,
            CopyPasteOptions copyPasteOptions)
        {
            return ElementTransformUtils.CopyElements(
                sourceDocument, new List<ElementId> { schemeId }, targetDocument, null, copyPasteOptions);
        }

        /// <summary>
        /// Одинаково ли содержимое схем: параметр и записи (значение, цвет, видимость, штриховка по имени) в том же
        /// порядке
        /// </summary>
        public static bool HasSameContent(
            Document sourceDocument,
            ColorFillScheme sourceScheme,
            Document targetDocument,
            ColorFillScheme targetScheme)
        {
            var sourceEntries = sourceScheme.GetEntries();
            var targetEntries = targetScheme.GetEntries();
            // The count check comes first because Zip stops at the shorter list. Entries are
            // paired by position, so the same entries in another order count as different.
            // Patterns are compared by name, and two missing patterns (both names null) count as
            // equal.
            return sourceScheme.ParameterDefinition == targetScheme.ParameterDefinition &&
                   sourceEntries.Count == targetEntries.Count &&
                   sourceEntries.Zip(targetEntries, (s, t) =>
                           GetValue(s) == GetValue(t) &&
                           s.IsVisible == t.IsVisible &&
                           Equals(s.Color, t.Color) &&
                           sourceDocument.GetElement(s.FillPatternId)?.Name == targetDocument.GetElement(t.FillPatternId)?.Name)
                       .All(same => same);
        }

        /// <summary>
        /// Заменяет содержимое схемы целевого документа содержимым исходной схемы. Штриховки записей берутся из
        /// целевого документа по имени, недостающие копируются
        /// </summary>
        /// <returns>False, если содержимое заменить не удалось</returns>
        public static bool ReplaceContent(
            Document sourceDocument,
            Document targetDocument,
            ColorFillScheme sourceScheme,
            ColorFillScheme targetScheme,
            CopyPasteOptions copyPasteOptions)
        {
            try
            {
                var entries = sourceScheme.GetEntries();
                foreach (var entry in entries)
                {
                    // An entry without a fill pattern element keeps its pattern id as it is.
                    if (!(sourceDocument.GetElement(entry.FillPatternId) is FillPatternElement pattern))
                        continue;
                    // A target pattern with the same name is reused; otherwise the pattern is
                    // copied and the first returned id is taken.
                    entry.FillPatternId = new FilteredElementCollector(targetDocument)
                        .OfClass(typeof(FillPatternElement))
                        .FirstOrDefault(p => p.Name == pattern.Name)?.Id ??
                        ElementTransformUtils.CopyElements(
                            sourceDocument, new List<ElementId> { pattern.Id }, targetDocument, null, copyPasteOptions).First();
                }

                targetScheme.ParameterDefinition = sourceScheme.ParameterDefinition;
                targetScheme.SetEntries(entries);
                return true;
            }
            catch
            {
                // Any exception gives false; patterns already copied for earlier entries are not
                // removed here.
                return false;
            }
        }

        /// <summary>
        /// Values are compared as text. The "R" format round-trips doubles, so 0.1 and 0.1000000001
        /// give different strings and do not count as equal.
        /// </summary>
        private static string GetValue(ColorFillSchemeEntry entry) =>
            entry.StorageType == StorageType.String ? entry.GetStringValue() : entry.GetDoubleValue().ToString("R");
    }
}
