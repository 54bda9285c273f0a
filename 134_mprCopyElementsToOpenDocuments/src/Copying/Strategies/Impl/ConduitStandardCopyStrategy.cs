/*
 * Copies conduit standards one at a time into another open document. For each one, the target is
 * searched for an element of the same category with the same name. CheckNeedReplace then decides,
 * from the duplicate-types setting and a prompt naming the standard, whether to replace it. A
 * duplicate that is kept aborts this standard with SkippedException. A duplicate that is replaced
 * is deleted before copying, so the target never holds two standards with that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования стандартов коробов. Двух стандартов с одним именем в документе не бывает: имеющийся
    /// стандарт заменяется (удаляется) или копирование стандарта пропускается
    /// </summary>
    public class ConduitStandardCopyStrategy : CopyStrategyBase<Element>
    {
        /// <inheritdoc />
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            Element standard,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // Only the source standard's category is searched, and the first element with an equal
            // name is taken.
            var existing = new FilteredElementCollector(targetDocument.Document)
                .OfCategoryId(standard.Category.Id)
                .FirstOrDefault(e => e.Name == standard.Name);
            var needReplace = CheckNeedReplace(
                () => existing != null,
                settings.TypesDuplicateAction,
                string.Format(Language.GetItem("typeExists"), standard.Name, Environment.NewLine));
            // Throwing instead of returning lets the caller tell a skipped standard from a copied
            // one.
            if (existing != null && !needReplace)
                throw new SkippedException();

            // Deletion comes before the copy so that the name is free when the copy arrives.
            if (existing != null)
                Delete(targetDocument, existing.Id);

            // A null transform copies without moving anything; the given paste options decide how
            // duplicate types are handled.
            ElementTransformUtils.CopyElements(
                originalDocument.Document, new List<ElementId> { standard.Id }, targetDocument.Document, null, copyPasteOptions);
        }
    }
}
