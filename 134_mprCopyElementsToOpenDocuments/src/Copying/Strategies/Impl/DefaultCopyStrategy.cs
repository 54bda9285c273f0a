using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;
using RenbeRia.Utils;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования элементов, для которых нет особой стратегии: элементов модели (по точке привязки
    /// вставки), элементов видов (на вид с тем же именем и типом) и прочих элементов документа
    /// </summary>
    public class DefaultCopyStrategy : CopyStrategyBase<Element>
    {
        /// <inheritdoc />
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var all = elements.ToList();

            // Elements that belong to no view are copied in one go, so that the links between them (hosts and
            // inserts, joins) are kept; if that fails, they are copied one by one and the failures are logged
            var modelElements = all.Where(e => e.Element.OwnerViewId == ElementId.InvalidElementId).ToList();
            if (!CopyTogether(originalDocument, targetDocument, modelElements, copyPasteOptions, settings))
                modelElements.ForEach(e => Copy(originalDocument, targetDocument, e, copyPasteOptions, settings));

            foreach (var element in all.Except(modelElements))
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            Element element,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            if (element.OwnerViewId == ElementId.InvalidElementId)
            {
                ElementTransformUtils.CopyElements(
                    originalDocument.Document,
                    new List<ElementId> { element.Id },
                    targetDocument.Document,
                    InsertionTransformHelper.GetInsertionTransform(originalDocument, targetDocument, settings.InsertionReference),
                    copyPasteOptions);
                return;
            }

            // An element of a view goes to the view of the same name and type; without one it is skipped
            var sourceView = (View)originalDocument.Document.GetElement(element.OwnerViewId);
            var targetView = new FilteredElementCollector(targetDocument.Document)
                .OfClass(typeof(View))
                .Cast<View>()
                .FirstOrDefault(v => !v.IsTemplate && v.Name == sourceView.Name && v.ViewType == sourceView.ViewType);
            if (targetView == null)
                throw new SkippedException();

            ElementTransformUtils.CopyElements(
                sourceView, new List<ElementId> { element.Id }, targetView, null, copyPasteOptions);
        }

        private static bool CopyTogether(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            List<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            if (elements.Count < 2)
                return false;

            using (var t = new Transaction(targetDocument.Document, Language.GetItem("m27")))
            {
                try
                {
                    t.Start();
                    if (settings.SuppressWarnings)
                        WarningSwallower.Set(t);

                    ElementTransformUtils.CopyElements(
                        originalDocument.Document,
                        elements.Select(e => e.Element.Id).ToList(),
                        targetDocument.Document,
                        InsertionTransformHelper.GetInsertionTransform(originalDocument, targetDocument, settings.InsertionReference),
                        copyPasteOptions);
                    return t.Commit() == TransactionStatus.Committed;
                }
                catch
                {
                    if (t.HasStarted())
                        t.RollBack();
                    return false;
                }
            }
        }
    }
}
