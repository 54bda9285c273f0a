/*
 * Copies selected browser items from one open document into several target documents and reports
 * pass, skip and error totals through CopyingFinished. For each target it may capture the open
 * views, then splits the items into worksets and per-strategy batches. It creates the worksets and
 * runs the batches inside one transaction group, which is rolled back if anything throws. The
 * passed and skipped counters go by ref through every step, and a dialog handler stays subscribed
 * for the whole run when warnings are suppressed. Captured snapshots are restored only after all
 * targets are done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModPlusAPI;
using RenbeRia;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia.Utils;
using mprCopyElementsToOpenDocuments.Copying.Factories;
using mprCopyElementsToOpenDocuments.Copying.Handlers;
using mprCopyElementsToOpenDocuments.Copying.Strategies;
using mprCopyElementsToOpenDocuments.Copying.Strategies.Impl;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;

namespace mprCopyElementsToOpenDocuments.Copying.Services;

public class CopyService
{
    /// <summary>
    /// One factory serves the whole service, so strategy instances stay the same across all targets
    /// and batches.
    /// </summary>
    private readonly CopyStrategyFactory _copyStrategyFactory;
    /// <summary>
    /// Raised once per CopyElements call, after the totals have been corrected with the logger's
    /// error and warning counts.
    /// </summary>
    public event Action<CopyResult> CopyingFinished;

    public CopyService()
    {
        _copyStrategyFactory = new CopyStrategyFactory();
    }

    public void CopyElements(
        RevitDocument originalDocument,
        IEnumerable<RevitDocument> targetDocuments,
        List<BrowserItem> browserItems,
        TabSettings settings,
        bool isModelElements = false)
    {
        // Materialised once because the targets are enumerated for the start log, the loop and the
        // completion log.
        var targetDocumentsList = targetDocuments.ToList();
        var passed = 0;
        var skipped = 0;

        Logger.Instance.AddInfo(
            string.Format(Language.GetItem("startCopyingElements"), originalDocument.Title,
                string.Join(", ", targetDocumentsList.Select(doc => doc.Title))));

        // Built once and shared by every target, so all of them get the same duplicate-type
        // handling.
        var copyPasteOptions = CreateCopyPasteOptionsByDuplicateAction(settings);
        var snapshots = new List<(ViewsSnapshot snapshot, UIDocument targetUiDocument)>();

        try
        {
            // КОСТЫЛЬ для пропуска появления диалогового окна по поводу типов семейств в профилях и фильтров при копировании
            if (settings.SuppressWarnings)
                ModPlus.UiApplication.DialogBoxShowing += UiApplicationOnDialogBoxShowing;

            // Each target is handled on its own: an exception from one is swallowed here, so the
            // next target still runs.
            foreach (var targetDocument in targetDocumentsList)
            {
                ViewsSnapshot? snapshot = null;

                try
                {
                    ActivateDocumentIfNeeded(targetDocument);

                    if (settings.CloseOpenedSchedule)
                    {
                        // Captured before anything is copied into this target, so the state handed
                        // back at restore time is the one from before the copy.
                        snapshot = RevitUiViewCapturer.Capture(new UIDocument(targetDocument.Document));
                    }

                    CopyElementsToDocument(originalDocument, browserItems, targetDocument, copyPasteOptions, settings,
                        isModelElements,
                        ref passed, ref skipped);
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    // Added in finally, so a target whose copy failed still has its views
                    // restored.
                    if (snapshot is not null)
                    {
                        snapshots.Add((snapshot, new UIDocument(targetDocument.Document)));
                    }
                }
            }
        }
        finally
        {
            if (settings.SuppressWarnings)
                ModPlus.UiApplication.DialogBoxShowing -= UiApplicationOnDialogBoxShowing;

            // Runs even if an exception leaves the outer block, and only after every target has
            // been processed.
            RestoreSnapshots(originalDocument, snapshots);
        }

        Logger.Instance.AddInfo(
            string.Format(Language.GetItem("completionCopyingElements"), originalDocument.Title,
                string.Join(", ", targetDocumentsList.Select(doc => doc.Title))));
        var errors = Logger.Instance.GetErrorsCount();
        var warnings = Logger.Instance.GetWarningsCount();
        // Logged errors and warnings are moved out of the pass count. For example, 10 passes with
        // 1 error and 2 warnings give 7 passed, 2 more skipped and 1 error.
        passed = passed - errors - warnings;
        skipped += warnings;
        CopyingFinished?.Invoke(new CopyResult(passed, skipped, errors));
    }

    /// <summary>
    /// Runs all work for one target inside one transaction group; for model elements, the insertion
    /// reference is logged before the group starts.
    /// </summary>
    private void CopyElementsToDocument(
        RevitDocument originalDocument,
        List<BrowserItem> browserItems,
        RevitDocument targetDocument,
        CopyPasteOptions copyPasteOptions,
        TabSettings settings,
        bool isModelElements,
        ref int passed,
        ref int skipped)
    {
        if (isModelElements)
        {
            LogInsertionReference(originalDocument, targetDocument, settings);
        }

        // Transactions committed while this group is open are merged into one undo step by
        // Assimilate, or discarded together by RollBack.
        using var transactionGroup = new TransactionGroup(targetDocument.Document, Language.GetItem("m27"));

        transactionGroup.Start();
        var passedBefore = passed;
        // Baselines for this target, used only by the catch block to tell this target's passes and
        // log entries from earlier ones.
        var loggedBefore = Logger.Instance.GetErrorsCount() + Logger.Instance.GetWarningsCount();

        try
        {
            var (worksetsToCopy, batchCopyDictionary) = GroupBrowserItems(originalDocument, browserItems);

            // Worksets are created before any element batch runs.
            CopyWorksets(targetDocument, worksetsToCopy, settings, ref passed, ref skipped);
            ExecuteBatchCopy(originalDocument, targetDocument, batchCopyDictionary, copyPasteOptions, settings,
                ref passed);

            transactionGroup.Assimilate();
        }
        catch (Exception exception)
        {
            // Everything copied into this target is undone, so its passes count as skipped; passes
            // already logged as errors or warnings stay, as the totals move those at the end.
            Logger.Instance.AddInfo(exception.Message);
            // Example: with 5 passes before this target, 9 after it and 1 new log entry, skipped
            // grows by 3 and passed is reset to 6.
            var logged = Logger.Instance.GetErrorsCount() + Logger.Instance.GetWarningsCount() - loggedBefore;
            skipped += passed - passedBefore - logged;
            passed = passedBefore + logged;
            if (transactionGroup.HasStarted())
                transactionGroup.RollBack();
        }
    }

    /// <summary>
    /// Splits the browser items into worksets to create and element lists keyed by copy strategy.
    /// </summary>
    private (List<Workset> worksetsToCopy, Dictionary<IElementCopyStrategy, List<(BrowserItem browserItem, Element element)>>
        batchCopyDictionary)
        GroupBrowserItems(RevitDocument originalDocument, List<BrowserItem> browserItems)
    {
        var worksetsToCopy = new List<Workset>();
        var batchCopyDictionary =
            new Dictionary<IElementCopyStrategy, List<(BrowserItem browserItem, Element element)>>();

        // The first pass collects the selected assemblies, so the second pass can leave out
        // elements that belong to one of them.
        var assemblyIds = new HashSet<ElementId>();
        foreach (var browserItem in browserItems)
        {
            if (browserItem.IsWorkset)
                continue;

            if (originalDocument.Document.GetElement(browserItem.Id) is AssemblyInstance assembly)
            {
                assemblyIds.Add(assembly.Id);
            }
        }

        foreach (var browserItem in browserItems)
        {
            if (browserItem.IsWorkset)
            {
                var worksetTable = originalDocument.Document.GetWorksetTable();
                var workset = worksetTable.GetWorkset(browserItem.WorksetId);

                // A workset id that the source table does not resolve is dropped without a log
                // entry or a skip count.
                if (workset != null)
                {
                    worksetsToCopy.Add(workset);
                }
            }
            else
            {
                var element = originalDocument.Document.GetElement(browserItem.Id);

                // может быть удален во время выполнения
                if (element is null)
                    continue;

                // An element is dropped only when its assembly is itself selected; assemblies and
                // members of unselected assemblies stay.
                if (element is not AssemblyInstance &&
                    element.AssemblyInstanceId != ElementId.InvalidElementId &&
                    assemblyIds.Contains(element.AssemblyInstanceId))
                {
                    continue;
                }

                var copyStrategy = _copyStrategyFactory.GetStrategy(element);

                // Items for the same strategy collect in one list, in the order they were
                // selected.
                if (!batchCopyDictionary.TryGetValue(copyStrategy, out var value))
                    batchCopyDictionary.Add(copyStrategy, [(browserItem, element)]);
                else
                    value.Add((browserItem, element));
            }
        }

        return (worksetsToCopy, batchCopyDictionary);
    }

    private void CopyWorksets(RevitDocument targetDocument, List<Workset> worksetsToCopy, TabSettings settings, ref int passed, ref int skipped)
    {
        foreach (var workset in worksetsToCopy)
        {
            CopyWorkset(targetDocument, workset, settings, ref passed, ref skipped);
        }
    }


    private void ExecuteBatchCopy(RevitDocument originalDocument, RevitDocument targetDocument, Dictionary<IElementCopyStrategy, List<(BrowserItem browserItem, Element element)>> batchCopyDictionary, CopyPasteOptions copyPasteOptions, TabSettings settings, ref int passed)
    {
        // необходимо копировать виды после спецификаций (видов), фильтров и других похожих элементов
        foreach (var keyValuePair in batchCopyDictionary.OrderBy(kv => GetStrategyPriority(kv.Key)))
            ExecuteSingleBatchCopy(originalDocument, targetDocument, keyValuePair.Key, keyValuePair.Value, copyPasteOptions, settings, ref passed);
    }

    /// <summary>
    /// Lower values run first. ExecuteBatchCopy sorts with a stable OrderBy, so strategies with
    /// equal priority keep the dictionary's enumeration order.
    /// </summary>
    private static int GetStrategyPriority(IElementCopyStrategy strategy) => strategy switch
    {
        // Фильтры
        FilterElementCopyStrategy => 0,
        // Виды после фильтров
        ViewCopyStrategy => 1,
        // Остальные типы стратегий
        _ => 2
    };

    private void ExecuteSingleBatchCopy(
        RevitDocument originalDocument,
        RevitDocument targetDocument,
        IElementCopyStrategy elementCopyStrategy,
        List<(BrowserItem browserItem, Element element)> elements,
        CopyPasteOptions copyPasteOptions,
        TabSettings settings,
        ref int passed)
    {
        // If CopyBatch throws, none of its elements are counted and the exception reaches the
        // transaction group, which rolls back the whole target.
        elementCopyStrategy.CopyBatch(originalDocument, targetDocument, elements, copyPasteOptions, settings);
        // Counts every element handed to the batch as passed; the logger's errors and warnings are
        // subtracted from the total at the end.
        passed += elements.Count;
    }

    /// <summary>
    /// Maps the general duplicate setting to a handler. UseDestinationTypes reuses target types and
    /// Abort cancels the paste. DefaultBehavior sets no handler, unless warnings are suppressed, in
    /// which case it acts like UseDestinationTypes.
    /// </summary>
    private static CopyPasteOptions CreateCopyPasteOptionsByDuplicateAction(TabSettings settings)
    {
        var copyPasteOptions = new CopyPasteOptions();

        switch (settings.GeneralDuplicateAction)
        {
            case GeneralDuplicateAction.UseDestinationTypes:
                copyPasteOptions.SetDuplicateTypeNamesHandler(new CustomCopyHandlerAllow());
                break;

            case GeneralDuplicateAction.Abort:
                copyPasteOptions.SetDuplicateTypeNamesHandler(new CustomCopyHandlerAbort());
                break;

            case GeneralDuplicateAction.DefaultBehavior:
                if (settings.SuppressWarnings)
                    goto case GeneralDuplicateAction.UseDestinationTypes;

                break;
        }

        return copyPasteOptions;
    }

    /// <summary>
    /// Subscribed only while copying with suppressed warnings; it answers OK to the dialog with
    /// this one id and leaves all other dialogs alone.
    /// </summary>
    private void UiApplicationOnDialogBoxShowing(object? sender, DialogBoxShowingEventArgs e)
    {
        if (e.DialogId == "Dialog_Revit_PasteSimilarSymbolsPaste")
        {
            e.OverrideResult((int)TaskDialogResult.Ok);
        }
    }

    /// <summary>
    /// Logs the origin of the insertion transform for the chosen reference; any failure is
    /// swallowed, so logging never stops the copy.
    /// </summary>
    private static void LogInsertionReference(RevitDocument originalDocument, RevitDocument targetDocument, TabSettings settings)
    {
        try
        {
            var insertionTransform = InsertionTransformHelper.GetInsertionTransform(
                originalDocument,
                targetDocument,
                settings.InsertionReference);

            Logger.Instance.AddInfo(
                string.Format(
                    Language.GetItem("insertionReferenceLog"),
                    GetInsertionReferenceName(settings.InsertionReference),
                    insertionTransform.Origin.X,
                    insertionTransform.Origin.Y,
                    insertionTransform.Origin.Z));
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Any value other than the two listed, InternalOrigin included, gets the internal origin
    /// label.
    /// </summary>
    private static string GetInsertionReferenceName(InsertionReference insertionReference)
    {
        return insertionReference switch
        {
            InsertionReference.ProjectBasePoint => Language.GetItem("insertionReferenceProjectBasePoint"),
            InsertionReference.SharedCoordinates => Language.GetItem("insertionReferenceSharedCoordinates"),
            _ => Language.GetItem("insertionReferenceInternalOrigin")
        };
    }

    #region CopyWorksets

    /// <summary>
    /// Creates a workset with the same name in the target and counts one pass on commit. It counts
    /// one skip on failure, or when the target is not workshared.
    /// </summary>
    private void CopyWorkset(RevitDocument targetDocument, Workset workset, TabSettings settings, ref int passed, ref int skipped)
    {
        if (targetDocument.Document.IsWorkshared)
        {
            using var trans = new Transaction(targetDocument.Document, Language.GetItem("m27"));
            trans.Start();
            if (settings.SuppressWarnings)
                WarningSwallower.Set(trans);

            try
            {
                Workset.Create(targetDocument.Document, workset.Name);
                trans.Commit();
                passed += 1;
            }
            catch
            {
                // ignored
                if (trans.HasStarted())
                    trans.RollBack();
                skipped += 1;
            }
        }
        else
        {
            Logger.Instance.AddInfo(string.Format(Language.GetItem("worksharingDisabledWarning"), targetDocument.Title));
            skipped += 1;
        }
    }
    #endregion

    #region Работа с документами

    /// <summary>
    /// Makes the target the active document by opening its path, if the document is valid, not
    /// already active, not a link and has a usable path; every failure is ignored.
    /// </summary>
    private static void ActivateDocumentIfNeeded(RevitDocument targetDocument)
    {
        try
        {
            var app = ModPlus.UiApplication;
            var activeDoc = app.ActiveUIDocument;
            var activeDocument = targetDocument?.Document;

            // Если документ недействительный, выходим
            if (activeDocument == null || !activeDocument.IsValidObject)
            {
                return;
            }

            // Если документ уже активен – выходим
            if (activeDoc is not null && activeDoc.Document.Equals(activeDocument))
            {
                return;
            }

            // Исключаем документы связанных файлов
            if (activeDocument.IsLinked)
            {
                return;
            }

            var fileName = activeDocument.PathName;

            // Если имя файла пустое, выходим
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Если путь не является сетевым и файл не существует, выходим
            if (!fileName.Contains("://") && !File.Exists(fileName))
            {
                return;
            }

            app.OpenAndActivateDocument(fileName);
        }
        catch
        {
            // ignored
        }
    }
    #endregion

    /// <summary>
    /// Hands the restore work to RevitEvent.Run as one delegate. The delegate activates the source
    /// document again and restores each snapshot, ignoring failures per snapshot.
    /// </summary>
    private static void RestoreSnapshots(RevitDocument originalDocument, List<(ViewsSnapshot snapshot, UIDocument targetUiDocument)> snapshotsToRestore)
    {
        var revitEvent = new RevitEvent();
        // The delegate gets its own copy of the list, so later changes to the caller's list do not
        // affect it.
        var capturedSnapshots = snapshotsToRestore.ToList();

        revitEvent.Run(() =>
        {
            ActivateDocumentIfNeeded(originalDocument);

            foreach (var (snapshot, targetUiDocument) in capturedSnapshots)
            {
                try
                {
                    RevitUiViewCapturer.RestoreAndCloseNewViews(targetUiDocument, snapshot);
                }
                catch
                {
                // ignored
                }
            }

             });
    }
}
