/*
 * Copies families into another open document by copying their symbols, which brings each family
 * along with them. When the target already has a family with the same name and replacement is
 * chosen, the old family is renamed to a random GUID first, so the copy arrives as a new family
 * under the original name. Instances of the old family are then switched to the copied symbols,
 * and the old family is deleted. When there is no such family, or it is kept, the method stops
 * right after the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования семейств: семейство копируется своими типоразмерами. Семейство с тем же именем в
    /// целевом документе заменяется копией (его экземпляры переходят на типоразмеры копии с тем же именем) или
    /// дополняется по правилам копирования типов
    /// </summary>
    public class FamilyCopyStrategy : CopyStrategyBase<Family>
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
            Family family,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var document = targetDocument.Document;
            var existing = new FilteredElementCollector(document)
                .OfClass(typeof(Family))
                .FirstOrDefault(f => f.Name == family.Name);
            // The prompt text names the family, and the answer also follows
            // settings.TypesDuplicateAction.
            var needReplace = CheckNeedReplace(
                () => existing != null,
                settings.TypesDuplicateAction,
                string.Format(Language.GetItem("familyExists"), family.Name, Environment.NewLine));

            // The existing family frees the name, so that the symbols bring a new family
            if (existing != null && needReplace)
                existing.Name = Guid.NewGuid().ToString();

            // The copied ids are turned back into elements, and only the FamilySymbol ones are
            // kept for remapping instances.
            var newSymbols = ElementTransformUtils.CopyElements(
                    originalDocument.Document, family.GetFamilySymbolIds(), document, null, copyPasteOptions)
                .Select(document.GetElement)
                .OfType<FamilySymbol>()
                .ToList();
            if (existing == null || !needReplace)
                return;

            // Instances whose symbol belongs to the renamed old family are collected into a list
            // before any type change, so ChangeTypeId does not alter the sequence being looped
            // over.
            foreach (var instance in new FilteredElementCollector(document)
                         .OfClass(typeof(FamilyInstance))
                         .Where(i => document.GetElement(i.GetTypeId()) is FamilySymbol s && s.FamilyId == existing.Id)
                         .ToList())
            {
                var symbolName = document.GetElement(instance.GetTypeId()).Name;
                // Each instance moves to the new symbol with the same name, or else to the first
                // copied symbol. For example, an old "600x600" with copies "600x600" and "900x900"
                // goes to "600x600", and an old "1200x600" also ends on "600x600". First() throws
                // if no symbol was copied.
                instance.ChangeTypeId((newSymbols.FirstOrDefault(s => s.Name == symbolName) ?? newSymbols.First()).Id);
            }

            // The old family is deleted only after its instances have moved, so they are not
            // deleted along with it.
            Delete(targetDocument, existing.Id);
        }
    }
}
