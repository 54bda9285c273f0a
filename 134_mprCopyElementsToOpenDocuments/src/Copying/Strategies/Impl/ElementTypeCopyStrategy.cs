using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования типов. Тип с тем же классом, семейством и именем в целевом документе заменяется
    /// копией (его элементы переходят на копию) или остается, по настройке
    /// </summary>
    public class ElementTypeCopyStrategy : CopyStrategyBase<ElementType>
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
            ElementType type,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var existing = new FilteredElementCollector(targetDocument.Document)
                .OfClass(typeof(ElementType))
                .Cast<ElementType>()
                .FirstOrDefault(t => t.GetType() == type.GetType() && t.FamilyName == type.FamilyName && t.Name == type.Name);
            var needReplace = CheckNeedReplace(
                () => existing != null,
                settings.TypesDuplicateAction,
                string.Format(Language.GetItem("typeExists"), type.Name, Environment.NewLine));

            // Without a replacement the copy goes by the duplicate type names handler of the options
            if (existing == null || !needReplace)
            {
                CopyType(originalDocument, targetDocument, type, copyPasteOptions);
                return;
            }

            // The existing type gives its name up to the copy, passes its elements over and is deleted
            var name = existing.Name;
            existing.Name = Guid.NewGuid().ToString();
            var newTypeId = CopyType(originalDocument, targetDocument, type, copyPasteOptions);
            foreach (var element in new FilteredElementCollector(targetDocument.Document)
                         .WhereElementIsNotElementType()
                         .Where(e => e.GetTypeId() == existing.Id)
                         .ToList())
            {
                element.ChangeTypeId(newTypeId);
            }

            Delete(targetDocument, existing.Id);
            Rename(targetDocument, newTypeId, name);
        }

        /// <summary>
        /// Копирует тип в целевой документ
        /// </summary>
        /// <returns>Id типа в целевом документе</returns>
        protected virtual ElementId CopyType(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            ElementType type,
            CopyPasteOptions copyPasteOptions)
        {
            return ElementTransformUtils.CopyElements(
                originalDocument.Document, new List<ElementId> { type.Id }, targetDocument.Document, null, copyPasteOptions).First();
        }
    }
}
