/*
 * Copies sheets into the target document and places the views of each source sheet on the copy.
 * CopyBatch resets the conflict state that is shared by the sheets of one batch, then calls the
 * base Copy for each sheet, which reaches CopyInner. CopyInner deals with a clash of sheet
 * numbers, copies the sheet and its own non-viewport elements, and asks GetTargetView which target
 * view to place for each source viewport. GetTargetView chooses to copy, reuse, replace or abort
 * for a view whose type and name already exist. It asks the user when the setting says so and
 * remembers an answer that is given for all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования листов: лист копируется с основными надписями и аннотациями, затем на него
    /// размещаются виды исходного листа. Вид, который уже есть в целевом документе, берется по настройке:
    /// копия, имеющийся вид, замена имеющегося, пропуск листа или вопрос пользователю
    /// </summary>
    public class SheetCopyStrategy : CopyStrategyBase<ViewSheet>
    {
        /// <summary>
        /// Holds the last dialog answer and its apply-to-all flag; GetTargetView reads and writes
        /// it across the sheets of one batch.
        /// </summary>
        private SheetViewConflictState _conflictState = new SheetViewConflictState();

        /// <inheritdoc />
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // An answer "for all" holds for the sheets of one document
            _conflictState = new SheetViewConflictState();
            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            ViewSheet sheet,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var document = targetDocument.Document;

            // Sheet numbers are unique: the sheet with the same number is replaced or the sheet is skipped
            var sameSheet = new FilteredElementCollector(document)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .FirstOrDefault(s => s.SheetNumber == sheet.SheetNumber);
            // Only the sheet number is compared; the sheet name is used only in the prompt text.
            var needReplace = CheckNeedReplace(
                () => sameSheet != null,
                settings.ViewsDuplicateAction,
                string.Format(Language.GetItem("m72"), sheet.Name, Environment.NewLine));
            if (sameSheet != null && !needReplace)
                throw new SkippedException();
            // The old sheet is deleted before the copy is made, so two sheets never hold the same
            // number at once.
            if (sameSheet != null)
                Delete(targetDocument, sameSheet.Id);

            // With one source id, the first returned id is the new sheet.
            var newSheet = (ViewSheet)document.GetElement(ElementTransformUtils.CopyElements(
                originalDocument.Document, new List<ElementId> { sheet.Id }, document, null, copyPasteOptions).First());
            // Elements owned by the source sheet are copied view to view, except viewports and
            // schedule sheet instances; the views are placed one by one below.
            CopyOwnedElements(sheet, newSheet, copyPasteOptions, e => !(e is Viewport) && !(e is ScheduleSheetInstance));

            // GetAllViewports gives ids; OfType drops any id that does not resolve to a Viewport.
            foreach (var viewport in sheet.GetAllViewports().Select(originalDocument.Document.GetElement).OfType<Viewport>())
            {
                var view = (View)originalDocument.Document.GetElement(viewport.ViewId);
                var viewId = GetTargetView(originalDocument, targetDocument, view, newSheet, copyPasteOptions, settings);
                // When the view cannot go on the new sheet, a warning is logged and the remaining
                // viewports are still processed.
                if (Viewport.CanAddViewToSheet(document, newSheet.Id, viewId))
                {
                    // The new viewport is centered at the source viewport's box center.
                    Viewport.Create(document, newSheet.Id, viewId, viewport.GetBoxCenter());
                }
                else
                {
                    Logger.Instance.AddWarning(string.Format(
                        Language.GetItem("viewNotPlacedOnSheet"), view.Name, newSheet.SheetNumber, targetDocument.Title));
                }
            }
        }

        /// <summary>
        /// Вид целевого документа для размещения на листе: копия исходного вида или имеющийся вид с тем же именем
        /// и типом, по действию для конфликта
        /// </summary>
        private ElementId GetTargetView(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            View view,
            ViewSheet newSheet,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var document = targetDocument.Document;
            // A view matches on view type and name; templates are never matched.
            var existing = new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .Cast<View>()
                .FirstOrDefault(v => !v.IsTemplate && v.ViewType == view.ViewType && v.Name == view.Name);
            // With no match, the source view is simply copied.
            if (existing == null)
                return CopyView(originalDocument, document, view, copyPasteOptions).Id;

            // A view other than a legend stands on one sheet only
            var isLegend = view.ViewType == ViewType.Legend;
            // A legend can always be reused; any other view can be reused only if it can still be
            // added to the new sheet.
            var canUseExisting = isLegend || Viewport.CanAddViewToSheet(document, newSheet.Id, existing.Id);
            var action = settings.SheetViewsDuplicateAction;
            // An earlier answer for all is reused without a dialog; otherwise Ask opens the dialog
            // for this conflict.
            if (action == SheetViewDuplicateAction.Ask && _conflictState.ApplyToAll)
            {
                action = _conflictState.Action;
            }
            else if (action == SheetViewDuplicateAction.Ask)
            {
                var result = SheetCopyDialogs.AskViewConflict(targetDocument.Title, view.Name, isLegend, canUseExisting);
                // The chosen action is stored even when ApplyToAll is false; only the flag decides
                // whether later conflicts reuse it.
                _conflictState.Action = action = result.Action;
                _conflictState.ApplyToAll = result.ApplyToAll;
            }

            switch (action)
            {
                // Abort ends the current sheet through SkippedException.
                case SheetViewDuplicateAction.Abort:
                    throw new SkippedException();
                // When canUseExisting is false, UseExisting does not match here and falls to
                // default, so the view is copied, for example a floor plan that is already on
                // another sheet.
                case SheetViewDuplicateAction.UseExisting when canUseExisting:
                    return existing.Id;
                case SheetViewDuplicateAction.Replace:
                    // The copy takes the existing view's places on sheets and its name
                    var newView = CopyView(originalDocument, document, view, copyPasteOptions);
                    // Every viewport that shows the old view, on any sheet, is switched to the
                    // copy before the old view is deleted.
                    foreach (var viewport in new FilteredElementCollector(document).OfClass(typeof(Viewport)).Cast<Viewport>()
                                 .Where(vp => vp.ViewId == existing.Id))
                    {
                        viewport.ViewId = newView.Id;
                    }

                    // The name is read before Delete, and Rename runs after it, so the name is
                    // free when the copy takes it.
                    var name = existing.Name;
                    Delete(targetDocument, existing.Id);
                    Rename(targetDocument, newView.Id, name);
                    return newView.Id;
                // Any other action, including UseExisting when reuse is not possible, places a
                // fresh copy.
                default:
                    return CopyView(originalDocument, document, view, copyPasteOptions).Id;
            }
        }

        /// <summary>
        /// Копирует вид; легенды и чертежные виды - с их элементами
        /// </summary>
        private static View CopyView(RevitDocument originalDocument, Document document, View view, CopyPasteOptions copyPasteOptions)
        {
            // With one source id, the first returned id is the new view; legends and drafting
            // views then also get their view-owned elements.
            var newView = (View)document.GetElement(ElementTransformUtils.CopyElements(
                originalDocument.Document, new List<ElementId> { view.Id }, document, null, copyPasteOptions).First());
            if (view.ViewType == ViewType.Legend || view is ViewDrafting)
                CopyOwnedElements(view, newView, copyPasteOptions, _ => true);
            return newView;
        }

        /// <summary>
        /// Collects the ids of elements owned by the source view that pass the predicate and copies
        /// them into the target view with no transform, so they keep their in-view positions.
        /// </summary>
        private static void CopyOwnedElements(View sourceView, View targetView, CopyPasteOptions copyPasteOptions, Func<Element, bool> predicate)
        {
            var ids = new FilteredElementCollector(sourceView.Document)
                .OwnedByView(sourceView.Id)
                .Where(predicate)
                .Select(e => e.Id)
                .ToList();
            // An empty list skips CopyElements entirely.
            if (ids.Any())
                ElementTransformUtils.CopyElements(sourceView, ids, targetView, null, copyPasteOptions);
        }
    }
}
