using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования типов групп. Тип группы, размещенной в исходном документе, копируется через ее
    /// экземпляр, чтобы тип пришел с элементами группы; временный экземпляр затем удаляется
    /// </summary>
    public class GroupTypeCopyStrategy : ElementTypeCopyStrategy
    {
        /// <inheritdoc />
        protected override ElementId CopyType(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            ElementType type,
            CopyPasteOptions copyPasteOptions)
        {
            var group = ((GroupType)type).Groups.FirstOrDefault();
            if (group == null)
                return base.CopyType(originalDocument, targetDocument, type, copyPasteOptions);

            var copiedGroup = ElementTransformUtils.CopyElements(
                    originalDocument.Document, new List<ElementId> { group.Id }, targetDocument.Document, null, copyPasteOptions)
                .Select(targetDocument.Document.GetElement)
                .OfType<Group>()
                .First();
            var typeId = copiedGroup.GetTypeId();
            Delete(targetDocument, copiedGroup.Id);
            return typeId;
        }
    }
}
