/*
 * Copies materials into the target document one by one: CopyBatch passes each item to the base
 * Copy, which reaches CopyInner. A material whose name is already in the target is checked against
 * the types duplicate setting, and a kept duplicate raises SkippedException. When it is replaced,
 * the old material is renamed to a GUID and the source material is copied in. Then every writable
 * element-id parameter in the target that pointed to the old material is set to the copy, and the
 * old material is removed through the base Delete.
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
    /// Стратегия копирования материалов. Материал с тем же именем в целевом документе заменяется копией
    /// (параметры элементов, ссылающиеся на него, переходят на копию) или остается, а копирование пропускается
    /// </summary>
    public class MaterialCopyStrategy : CopyStrategyBase<Material>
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
            Material material,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var document = targetDocument.Document;
            // The == comparison is ordinal and case-sensitive, so "Concrete" and "concrete" are
            // two different materials here.
            var existing = new FilteredElementCollector(document)
                .OfClass(typeof(Material))
                .FirstOrDefault(m => m.Name == material.Name);
            var needReplace = CheckNeedReplace(
                () => existing != null,
                settings.TypesDuplicateAction,
                string.Format(Language.GetItem("materialExists"), material.Name, Environment.NewLine));
            if (existing != null && !needReplace)
                throw new SkippedException();

            // Renaming first frees the name for the incoming copy while the old material still
            // exists for relinking.
            if (existing != null)
                existing.Name = Guid.NewGuid().ToString();

            // CopyElements returns the ids of the new elements; with a single source id, the first
            // one is the copied material.
            var newMaterialId = ElementTransformUtils.CopyElements(
                originalDocument.Document, new List<ElementId> { material.Id }, document, null, copyPasteOptions).First();
            // With no previous material there is nothing to relink or delete.
            if (existing == null)
                return;

            // The OR of the element type filter and its inverted form passes every element, so
            // both types and instances are scanned; ToList collects all matches before the first
            // Set call.
            foreach (var parameter in new FilteredElementCollector(document)
                         .WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(), new ElementIsElementTypeFilter(true)))
                         .SelectMany(e => e.Parameters.Cast<Parameter>())
                         .Where(p => p.StorageType == StorageType.ElementId && !p.IsReadOnly && p.AsElementId() == existing.Id)
                         .ToList())
            {
                parameter.Set(newMaterialId);
            }

            // Deletion comes last, after no writable parameter refers to the old material.
            Delete(targetDocument, existing.Id);
        }
    }
}
