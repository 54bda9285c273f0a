/*
 * Runs the shared per-element copy procedure for every copy strategy. Copy opens a transaction on
 * the target document, checks that the element's runtime type is T and passes it to the subclass's
 * CopyInner, then commits. A SkippedException rolls the transaction back and logs a warning, and
 * any other exception rolls back and logs an error, so one failing element does not stop the
 * caller's loop. Subclasses implement CopyBatch by calling Copy for each element. The protected
 * helpers change the target document, so they are called from CopyInner while Copy's transaction
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies
{
    /// <summary>
    /// Base copy strategy
    /// </summary>
    public abstract class CopyStrategyBase<T> : IElementCopyStrategy
        where T : Element
    {
        /// <inheritdoc />
        public abstract void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings);

        /// <summary>
        /// Subclass logic for one element, already cast to T. It runs inside the transaction that
        /// Copy started. Throwing SkippedException makes Copy log a skip instead of an error.
        /// </summary>
        protected abstract void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            T element,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings);

        /// <summary>
        /// Copies one element in its own transaction, so a rollback undoes only this element's
        /// changes.
        /// </summary>
        public void Copy(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            (BrowserItem BrowserItem, Element Element) element,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            using (var t = new Transaction(targetDocument.Document, Language.GetItem("m27")))
            {
                try
                {
                    t.Start();
                    // The transaction is passed to WarningSwallower only when the tab settings ask
                    // for warnings to be suppressed.
                    if (settings.SuppressWarnings)
                        WarningSwallower.Set(t);

                    // An element of another type raises ArgumentException. The general catch below
                    // turns it into a rolled-back transaction and a logged error.
                    if (element.Element is T dElement)
                    {
                        CopyInner(originalDocument, targetDocument, dElement, copyPasteOptions, settings);
                    }
                    else
                    {
                        throw new ArgumentException($"Element must be of type {typeof(T).Name}");
                    }

                    // The commit is reached only when CopyInner returned without throwing.
                    t.Commit();
                }
                catch (SkippedException)
                {
                    // HasStarted guards the case where t.Start itself threw, so RollBack is not
                    // called on a transaction that never started.
                    if (t.HasStarted())
                        t.RollBack();

                    // The skip warning names the browser item by name, id and category.
                    Logger.Instance.AddWarning(string.Format(Language.GetItem("elementCopySkipped"),
                        element.BrowserItem.Name,
                        element.BrowserItem.Id,
                        element.BrowserItem.CategoryName));
                }
                catch (Exception exception)
                {
                    if (t.HasStarted())
                        t.RollBack();

                    Logger.Instance.AddError(string.Format(Language.GetItem("elementCopyError"),
                        element.BrowserItem.Name,
                        element.BrowserItem.Id,
                        element.BrowserItem.CategoryName,
                        exception.Message));
                }
            }
        }

        /// <summary>
        /// Returns false when the condition finds no duplicate. When there is a duplicate, Abort
        /// throws SkippedException. Ask shows a yes/no box, throws SkippedException on "no" and
        /// returns true on "yes". Replace returns true, and any other action value returns false.
        /// For example, with a duplicate present and Ask answered "no", the element is skipped and
        /// Copy logs a warning.
        /// </summary>
        protected bool CheckNeedReplace(Func<bool> condition, DuplicateAction action, string message)
        {
            if (!condition.Invoke())
                return false;

            return action switch
            {
                DuplicateAction.Abort => throw new SkippedException(),
                DuplicateAction.Ask when !MessageBox.ShowYesNo(message) => throw new SkippedException(),
                DuplicateAction.Ask => true,
                DuplicateAction.Replace => true,
                _ => false
            };
        }

        /// <summary>
        /// Безопасное удаление элемента из документа.
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="elementId">Id элемента для удаления</param>
        protected void Delete(RevitDocument document, ElementId elementId)
        {
            // A null or invalid id is ignored, so callers can pass the id of an element that may
            // not exist.
            if (elementId == null || elementId == ElementId.InvalidElementId)
                return;

            document.Document.Delete(elementId);
        }

        /// <summary>
        /// Безопасное удаление элементов из документа.
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="elementIds">Коллекция id элементов для удаления</param>
        protected void Delete(RevitDocument document, ICollection<ElementId> elementIds)
        {
            // A null or empty collection returns without calling Document.Delete.
            if (elementIds == null || !elementIds.Any())
                return;

            document.Document.Delete(elementIds);
        }

        protected void Rename(RevitDocument document, ElementId elementId, string newName)
        {
            if (elementId == null || elementId == ElementId.InvalidElementId)
                return;

            document.Document.GetElement(elementId).Name = newName;
        }

        /// <summary>
        /// Выполнить действие во вложенной транзакции
        /// </summary>
        protected void ExecuteInSubTransaction(RevitDocument doc, Action action)
        {
            // A Revit SubTransaction can only start while a transaction is open on the document.
            // If the action throws, Commit is skipped and the exception propagates once the using
            // block disposes the subtransaction.
            using var st = new SubTransaction(doc.Document);
            st.Start();
            action.Invoke();
            st.Commit();
        }
    }
}
