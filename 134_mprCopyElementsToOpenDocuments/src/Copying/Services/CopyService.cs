/*
 * Copies elements picked in a browser tree from one open Revit document into each of several
 * target documents, then reports passed, skipped and error counts. CopyElements goes through the
 * targets one by one: it activates each, may capture its open views, and calls
 * CopyElementsToDocument, which wraps all work for that target in one transaction group. Inside
 * it, GroupBrowserItems splits the items into worksets and per-strategy batches, CopyWorksets
 * creates the worksets, and ExecuteBatchCopy runs the batches with filter and view strategies
 * first. The passed and skipped counters pass by ref through these calls and are corrected at the
 * end against the logger's error and warning counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using mprCopyElementsToOpenDocuments.Copying.Factories;
using mprCopyElementsToOpenDocuments.Copying.Handlers;
using mprCopyElementsToOpenDocuments.Copying.Strategies;
using mprCopyElementsToOpenDocuments.Copying.Strategies.Impl;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Copying.Services
{
    /// <summary>
    /// Copy elements from original document to opened documents
    /// </summary>
    public class CopyService
    {
        /// <summary>
        /// Its strategy instances become the dictionary keys in GroupBrowserItems, so elements
        /// mapped to the same instance share one batch.
        /// </summary>
        private readonly CopyStrategyFactory _copyStrategyFactory;

        /// <summary>
        /// Copy service
        /// </summary>
        public CopyService()
        {
            _copyStrategyFactory = new CopyStrategyFactory();
        }

        /// <summary>
        /// Event CopyingFinished
        /// </summary>
        public event Action<CopyResult> CopyingFinished;

        /// <summary>
        /// Copy elements
        /// </summary>
        /// <param name="originalDocument">Original document</param>
        /// <param name="targetDocuments">Opened documents</param>
        /// <param name="browserItems">Selected elements from the view tree</param>
        /// <param name="settings">Options</param>
        /// <param name="isModelElements">When copying model elements, the insertion reference is logged for each document</param>
        public void CopyElements(
            RevitDocument originalDocument,
            IEnumerable<RevitDocument> targetDocuments,
            List<BrowserItem> browserItems,
            TabSettings settings,
            bool isModelElements = false)
        {
            // Materialized once because the targets are enumerated three times: for the start log,
            // the copy loop and the completion log.
            var revitDocuments = targetDocuments.ToList();
            var passed = 0;
            var skipped = 0;

            Logger.Instance.AddInfo(string.Format(
                Language.GetItem("startCopyingElements"),
                originalDocument.Title,
                string.Join(", ", revitDocuments.Select(doc => doc.Title))));
            
            // Built once and shared by every target document and every batch.
            var copyPasteOptions = CreateCopyPasteOptionsByDuplicateAction(settings);

            // Snapshots are only collected in the loop and restored after all targets are done, in
            // the outer finally.
            var snapshotsToRestore = new List<(ViewsSnapshot, UIDocument)>();

            try
            {
                // Subscribed before the loop and removed in the outer finally, so the handler does
                // not stay attached after this call, even if something throws.
                if (settings.SuppressWarnings)
                    ModPlus.UiApplication.DialogBoxShowing += UiApplicationOnDialogBoxShowing;

                foreach (var revitDocument in revitDocuments)
                {
                    ViewsSnapshot snapshot = null;
                    try
                    {
                        // Activation comes before capture so the snapshot is taken of the target's
                        // views. A failed activation is swallowed inside, and copying still goes
                        // ahead.
                        ActivateDocumentIfNeeded(revitDocument);

                        if (settings.CloseOpenedSchedule)
                        {
                            snapshot = RevitUiViewCapturer.Capture(new UIDocument(revitDocument.Document));
                        }

                        // If this throws, the empty catch below drops the exception so the
                        // remaining targets are still processed. Counts already changed through
                        // ref are kept.
                        CopyElementsToDocument(
                            originalDocument,
                            browserItems,
                            revitDocument,
                            copyPasteOptions,
                            settings,
                            isModelElements,
                            ref passed,
                            ref skipped);
                    }
                    catch
                    {
                        // continue to next document
                    }
                    finally
                    {
                        // Added in finally so views opened during a failed copy are restored too.
                        // The restore gets its own new UIDocument for the same document.
                        if (snapshot != null)
                        {
                            snapshotsToRestore.Add((snapshot, new UIDocument(revitDocument.Document)));
                        }
                    }
                }
            }
            finally
            {
                if (settings.SuppressWarnings)
                    ModPlus.UiApplication.DialogBoxShowing -= UiApplicationOnDialogBoxShowing;
                
                // Runs even when the loop throws. The restore is queued through an external event
                // rather than run inline.
                RestoreSnapshots(originalDocument, snapshotsToRestore);
            }

            Logger.Instance.AddInfo(string.Format(
                Language.GetItem("completionCopyingElements"),
                originalDocument.Title,
                string.Join(", ", revitDocuments.Select(doc => doc.Title))));
            
            var errorsCount = Logger.Instance.GetErrorsCount();
            var warningsCount = Logger.Instance.GetWarningsCount();

            // Errors and warnings from the logger's totals are taken out of passed, and warnings
            // are counted as skipped instead. Example: passed 10 with 1 error and 2 warnings gives
            // passed 7, skipped increased by 2, and errors 1.
            passed -= errorsCount + warningsCount;
            skipped += warningsCount;
            
            // Raised once per call with the corrected counts. It is not raised if an exception
            // escapes before this point.
            CopyingFinished?.Invoke(new CopyResult(passed, skipped, errorsCount));
        }

        /// <summary>
        /// Copy elements to document
        /// </summary>
        private void CopyElementsToDocument(
            RevitDocument originalDocument, 
            List<BrowserItem> browserItems, 
            RevitDocument targetDocument,
            CopyPasteOptions copyPasteOptions, 
            TabSettings settings, 
            bool isModelElements,
            ref int passed, ref int skipped)
        {
            // Only logs; any failure in computing or writing the entry is swallowed inside.
            if (isModelElements) LogInsertionReference(originalDocument, targetDocument, settings);
            
            // Baselines are taken before any work so the catch block can tell how much of this
            // target's progress to move into skipped.
            var passedBefore = passed;
            var loggedBefore = Logger.Instance.GetErrorsCount() + Logger.Instance.GetWarningsCount();
            // One group per target, so every workset and batch for this target is either kept
            // together by Assimilate or undone together by RollBack.
            using (var transactionGroup = new TransactionGroup(targetDocument.Document, Language.GetItem("m27")))
            {
                transactionGroup.Start();

                try
                {
                    var (worksetsToCopy, batchCopyDictionary) = GroupBrowserItems(originalDocument, browserItems);
                    CopyWorksets(targetDocument, worksetsToCopy, settings, ref passed, ref skipped);
                    ExecuteBatchCopy(
                        originalDocument, targetDocument, 
                        batchCopyDictionary, copyPasteOptions, 
                        settings, ref passed);
                    
                    // Assimilate merges the group's inner transactions into one undo entry in the
                    // target document.
                    transactionGroup.Assimilate();
                }
                catch (Exception exception)
                {
                    // On any failure the whole group is rolled back, undoing worksets and batches
                    // already copied into this target. What was counted as passed for this target
                    // is moved to skipped; passes already logged as errors or warnings stay, as the
                    // totals move those at the end.
                    if (transactionGroup.HasStarted()) transactionGroup.RollBack();
                    // Example: passedBefore 5, passed 9 at the failure, and 1 newly logged error.
                    // Then skipped grows by 3 and passed becomes 6.
                    var logged = Logger.Instance.GetErrorsCount() + Logger.Instance.GetWarningsCount() - loggedBefore;
                    skipped += passed - passedBefore - logged;
                    passed = passedBefore + logged;
                    Logger.Instance.AddInfo(exception.Message);
                }
            }
        }

        /// <summary>
        /// Группируем элементы из дерева по стратегиям копирования
        /// </summary>
        private (List<Workset> worksetsToCopy, Dictionary<IElementCopyStrategy, List<(BrowserItem Item, Element Element)>> batchCopyDictionary) 
            GroupBrowserItems(RevitDocument originalDocument, List<BrowserItem> browserItems)
        {
            var worksetsToCopy = new List<Workset>();
            // Keys are strategy instances from the factory, so grouping relies on reference
            // equality of those shared objects.
            var batchCopyDictionary = new Dictionary<IElementCopyStrategy, List<(BrowserItem Item, Element Element)>>();
            
            // Collect AssemblyInstance IDs selected by the user
            var selectedAssemblyInstanceIds = new HashSet<ElementId>();
            // A separate first pass is needed because an assembly can come after its members in
            // the list. With all selected assembly ids known up front, the second pass can drop
            // members in any order.
            foreach (var item in browserItems)
            {
                if (item.IsWorkset) continue;
                
                // If the id does not resolve, the element is null and the type pattern below is
                // false, so nothing is added.
                var element = originalDocument.Document.GetElement(item.Id);

                if (element is AssemblyInstance assemblyInstance)
                {
                    selectedAssemblyInstanceIds.Add(assemblyInstance.Id);
                }
            }
            
            foreach (var browserItem in browserItems)
            {
                if (browserItem.IsWorkset)
                {
                    // The table is fetched again for each workset item. An id the source does not
                    // know gives null, and the item is ignored without being counted.
                    var worksetTable = originalDocument.Document.GetWorksetTable();
                    var workset = worksetTable.GetWorkset(browserItem.WorksetId);
                    
                    if (workset != null)
                    {
                        worksetsToCopy.Add(workset);
                    }
                }
                else
                {
                    var element = originalDocument.Document.GetElement(browserItem.Id);
                    // Items whose id no longer resolves in the source are dropped and counted
                    // neither as passed nor as skipped.
                    if (element == null) continue;
                    
                    // Skip elements that are part of an already selected AssemblyInstance
                    if (!(element is AssemblyInstance) && 
                        element.AssemblyInstanceId != ElementId.InvalidElementId && 
                        selectedAssemblyInstanceIds.Contains(element.AssemblyInstanceId))
                    {
                        continue;
                    }
  
                    var strategy = _copyStrategyFactory.GetStrategy(element);
                    
                    // Within each batch, items keep the order they had in the browser list.
                    if (!batchCopyDictionary.TryGetValue(strategy, out var elementsGroup))
                    {
                        batchCopyDictionary.Add(
                            strategy,
                            new List<(BrowserItem Item, Element Element)> { (browserItem, element) });
                    }
                    else
                    {
                        elementsGroup.Add((browserItem, element));
                    }
                }
            }

            return (worksetsToCopy, batchCopyDictionary);
        }

        /// <summary>
        /// Копируем рабочие наборы
        /// </summary>
        private void CopyWorksets(
            RevitDocument targetDocument,
            List<Workset> worksetsToCopy,
            TabSettings settings,
            ref int passed,
            ref int skipped)
        {
            // Each workset gets its own transaction inside the caller's transaction group. One
            // failed workset counts as skipped and does not stop the rest.
            foreach (var workset in worksetsToCopy)
            {
                CopyWorkset(targetDocument, workset, settings, ref passed, ref skipped);
            }
        }

        /// <summary>
        /// Выполняем batch copy
        /// </summary>
        private void ExecuteBatchCopy(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            Dictionary<IElementCopyStrategy, List<(BrowserItem Item, Element Element)>> batchCopyDictionary,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings,
            ref int passed)
        {
            // Sort strategies to ensure correct copy order:
            // 1. FilterElementCopyStrategy (Filters/Templates)
            // 2. ViewCopyStrategy (Views/Sheets)
            // 3. Others
            var sortedBatches = batchCopyDictionary.OrderBy(kv => GetStrategyPriority(kv.Key));

            // OrderBy is a stable sort, so strategies with equal priority keep the order in which
            // the dictionary enumerates them.
            foreach (var batch in sortedBatches)
            {
                ExecuteSingleBatchCopy(
                    originalDocument,
                    targetDocument,
                    batch.Key,
                    batch.Value,
                    copyPasteOptions,
                    settings,
                    ref passed);
            }
        }

        /// <summary>
        /// Matching is on runtime type, so a strategy class that derives from one of the listed
        /// classes would get that class's priority.
        /// </summary>
        private static int GetStrategyPriority(IElementCopyStrategy strategy)
        {
            return strategy switch
            {
                FilterElementCopyStrategy => 0, // TemplateFilter
                Copying.Strategies.Impl.ViewCopyStrategy => 1, // View
                _ => 2 // Others (Family, Material, etc.)
            };
        }

        /// <summary>
        /// Выполняем batch copy для одной стратегии
        /// </summary>
        private void ExecuteSingleBatchCopy(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IElementCopyStrategy elementCopyStrategy,
            List<(BrowserItem Item, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings,
            ref int passed)
        {
            // If CopyBatch throws, nothing is added to passed. The exception reaches the
            // transaction group's catch in CopyElementsToDocument, and the whole target is rolled
            // back.
            elementCopyStrategy.CopyBatch(
                originalDocument,
                targetDocument,
                elements,
                copyPasteOptions,
                settings);

            // Every item in the batch counts as passed once CopyBatch returns, whatever happened
            // to individual elements. The final correction in CopyElements then subtracts logged
            // errors and warnings.
            passed += elements.Count;
        }

        /// <summary>
        /// Create copy paste options
        /// </summary>
        /// <param name="settings">Options</param>
        /// <returns></returns>
        private static CopyPasteOptions CreateCopyPasteOptionsByDuplicateAction(TabSettings settings)
        {
            var copyPasteOptions = new CopyPasteOptions();

            // Abort and UseDestinationTypes each install a handler that answers duplicate type
            // names without asking. DefaultBehavior leaves the options unchanged unless
            // SuppressWarnings is set, in which case it jumps to the UseDestinationTypes case.
            // Values not listed also leave the default handling in place.
            switch (settings.GeneralDuplicateAction)
            {
                case Enums.GeneralDuplicateAction.Abort:
                    copyPasteOptions.SetDuplicateTypeNamesHandler(new CustomCopyHandlerAbort());
                    break;
                case Enums.GeneralDuplicateAction.DefaultBehavior:
                    if (settings.SuppressWarnings)
                        goto case Enums.GeneralDuplicateAction.UseDestinationTypes;
                    break;
                case Enums.GeneralDuplicateAction.UseDestinationTypes:
                    copyPasteOptions.SetDuplicateTypeNamesHandler(new CustomCopyHandlerAllow());
                    break;
            }

            return copyPasteOptions;
        }
        
        /// <summary>
        /// Обработчик события показа диалога - устанавливаем способ копирования дубликата
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void UiApplicationOnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            // Only this dialog id is answered, with result 1. Every other dialog is left to show
            // as usual.
            if (e.DialogId == "Dialog_Revit_PasteSimilarSymbolsPaste")
            {
                e.OverrideResult(1);
            }
        }

        /// <summary>
        /// Логирует точку привязки вставки
        /// </summary>
        /// <param name="originalDocument">Исходный документ</param>
        /// <param name="targetDocument">Целевой документ</param>
        /// <param name="settings">Настройки</param>
        private static void LogInsertionReference(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            TabSettings settings)
        {
            try
            {
                // The transform origin's X, Y and Z fill the localized message. Any exception from
                // computing the transform or from logging is dropped so copying continues.
                var transform = InsertionTransformHelper.GetInsertionTransform(
                    originalDocument,
                    targetDocument,
                    settings.InsertionReference);

                Logger.Instance.AddInfo(
                    string.Format(
                        Language.GetItem("insertionReferenceLog"),
                        GetInsertionReferenceName(settings.InsertionReference),
                        transform.Origin.X,
                        transform.Origin.Y,
                        transform.Origin.Z));
            }
            catch
            {
                // Игнорируем ошибки логирования - это не критично
            }
        }

        /// <summary>
        /// Gets the name of the insertion reference for logging
        /// </summary>
        /// <param name="insertionReference">Insertion reference type</param>
        /// <returns>Localized name of the insertion reference</returns>
        private static string GetInsertionReferenceName(Enums.InsertionReference insertionReference)
        {
            // Any value other than the two named ones, including InternalOrigin, maps to the
            // internal origin text.
            return insertionReference switch
            {
                Enums.InsertionReference.ProjectBasePoint => Language.GetItem("insertionReferenceProjectBasePoint"),
                Enums.InsertionReference.SharedCoordinates => Language.GetItem("insertionReferenceSharedCoordinates"),
                _ => Language.GetItem("insertionReferenceInternalOrigin")
            };
        }
        
        /// <summary>
        /// Copy workset. If worksharing is disabled in the target document, the workset is skipped
        /// </summary>
        private void CopyWorkset(
            RevitDocument documentTo,
            Workset workset,
            TabSettings settings,
            ref int passed, ref int skipped)
        {
            // A target without worksharing counts the workset as skipped and logs an info line,
            // without opening a transaction.
            if (documentTo.Document.IsWorkshared)
            {
                using (var tr = new Transaction(documentTo.Document, Language.GetItem("m27")))
                {
                    tr.Start();
                    if (settings.SuppressWarnings)
                        WarningSwallower.Set(tr);

                    // Any exception from creating the workset or committing rolls back only this
                    // transaction and counts the workset as skipped. The surrounding group and the
                    // other worksets go on.
                    try
                    {
                        // ReSharper disable once AssignNullToNotNullAttribute
                        Workset.Create(documentTo.Document, workset.Name);
                        tr.Commit();
                        // Incremented only after a successful commit, so a rollback never leaves a
                        // workset counted as passed.
                        passed++;
                    }
                    catch
                    {
                        if (tr.HasStarted()) tr.RollBack();
                        skipped++;
                    }
                }
            }
            else
            {
                Logger.Instance.AddInfo(string.Format(Language.GetItem("worksharingDisabledWarning"), documentTo.Title));
                skipped++;
            }
        }

        /// <summary>
        /// Activate the target document if it's not already active
        /// </summary>
        /// <param name="targetDocument">Target document to potentially activate</param>
        private static void ActivateDocumentIfNeeded(RevitDocument targetDocument)
        {
            // Every failure, including one from OpenAndActivateDocument, is swallowed, so callers
            // cannot tell whether activation happened.
            try
            {
                var uIApp = ModPlus.UiApplication;
                var currentActiveDoc = uIApp.ActiveUIDocument;
                var targetDoc = targetDocument?.Document;

                // Each check below returns early without activating: an invalid target, a target
                // that is already active, a linked document, an unsaved document, and a local path
                // that is missing on disk.
                if (targetDoc == null || !targetDoc.IsValidObject)
                {
                    return;
                }

                // Check if the target document is already active
                if (currentActiveDoc != null && currentActiveDoc.Document.Equals(targetDoc))
                {
                    return;
                }

                // Do not try to activate linked documents
                if (targetDoc.IsLinked)
                {
                    return;
                }

                // Only activate documents that are saved to disk (file path not empty)
                // This prevents attempting to open new/unsaved documents (title-only docs)
                var targetPath = targetDoc.PathName;
                if (string.IsNullOrEmpty(targetPath))
                {
                    return;
                }

                // If the path isn't an actual URL/file, skip to avoid exception
                if (!targetPath.Contains("://"))
                {
                    if (!System.IO.File.Exists(targetPath))
                    {
                        return;
                    }
                }

                // Activate the target document
                uIApp.OpenAndActivateDocument(targetPath);
            }
            catch
            {
                // If activation fails, continue with operation
            }
        }

        private static void RestoreSnapshots(RevitDocument originalDocument, List<(ViewsSnapshot, UIDocument)> snapshotsToRestore)
        {
            // Restoring snapshots requires a valid Revit API context, so marshal via RevitEvent.
            var externalEvent = new RevitEvent();
            // The lambda captures a copy of the list, so later changes to the caller's list do not
            // affect the queued restore.
            var capturedSnapshots = snapshotsToRestore.ToList();

            externalEvent.Run(() =>
            {
                // The source document is made active again first, and then each target's views are
                // restored.
                ActivateDocumentIfNeeded(originalDocument);

                foreach (var snapshotToRestore in capturedSnapshots)
                {
                    var (snapshot, uiDoc) = snapshotToRestore;
                    try
                    {
                        // A failure on one document is ignored so the remaining documents are
                        // still restored.
                        RevitUiViewCapturer.RestoreAndCloseNewViews(uiDoc, snapshot);
                    }
                    catch
                    {
                        // Ignore failures when restoring individual documents
                    }
                }
            });
        }
    }
}
