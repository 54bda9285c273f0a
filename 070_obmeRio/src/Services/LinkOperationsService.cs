/*
 * Carries out link operations on one Revit document: collecting, adding, deleting, loading,
 * unloading, reloading and repathing links, and moving link types and instances between worksets.
 * Each per-link action is delegated to an ILinkHandler from the factory, chosen by file extension
 * when adding and by the LinkItem otherwise. Bulk operations go through ExecuteBulkOperation and
 * ProcessItems, which tally successes, skips and failures into a BulkOperationResult and log
 * failures instead of throwing. Adding uses one transaction per file, and only afterwards unloads
 * the Revit links queued for the AddUnloaded behavior.
 */
namespace obmeRio.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;

    using obmeRio.Enums;
    using obmeRio.Handlers;
    using obmeRio.Helpers;
    using obmeRio.Models;

    using ModPlusAPI;

    /// <summary>
    /// Сервис операций со связями
    /// </summary>
    public class LinkOperationsService : ILinkOperationsService
    {
        // Revit reports this error when a link was saved by a newer version of Revit.
        private const string LaterRevitVersionErrorText = "The model was saved by a later version of Revit.";
        /// <summary>
        /// Every collector, transaction and handler call in this service acts on this document. The
        /// handlers come from the factory in the next field.
        /// </summary>
        private readonly Document _document;
        private readonly LinkHandlerFactory _handlerFactory;

        /// <summary>
        /// Создаёт экземпляр <see cref="LinkOperationsService"/>
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="handlerFactory">Фабрика обработчиков</param>
        public LinkOperationsService(Document document, LinkHandlerFactory handlerFactory)
        {
            _document = document;
            _handlerFactory = handlerFactory;
        }

        /// <inheritdoc/>
        public IEnumerable<LinkItem> CollectLinks()
        {
            // Each handler's links are appended in the order the factory yields handlers. Nothing
            // is deduplicated, so a link reported by two handlers appears twice.
            var links = new List<LinkItem>();
            foreach (var handler in _handlerFactory.GetAllHandlers())
            {
                links.AddRange(handler.CollectLinks(_document));
            }

            return links;
        }

        /// <inheritdoc/>
        public BulkOperationResult AddLinks(IEnumerable<string> filePaths, LinkOptions options)
        {
            // A null list counts as empty. Each path becomes an item with no workset names, so
            // ApplyItemWorksets hands back the shared options unchanged.
            IEnumerable<LinkAddItem> items = (filePaths ?? Enumerable.Empty<string>())
                .Select(filePath => new LinkAddItem { FilePath = filePath });

            return AddLinks(items, options);
        }

        /// <inheritdoc/>
        public BulkOperationResult AddLinks(IEnumerable<LinkAddItem> items, LinkOptions options)
        {
            var result = new BulkOperationResult();
            // Holds Revit links added with the AddUnloaded behavior. They are unloaded in a second
            // pass, once every per-file transaction has closed.
            var unloadQueue = new List<(ILinkHandler Handler, string FilePath)>();

            foreach (LinkAddItem item in items ?? Enumerable.Empty<LinkAddItem>())
            {
                // Null items and blank paths are skipped silently and counted in no tally.
                if (string.IsNullOrWhiteSpace(item?.FilePath))
                {
                    continue;
                }

                string file = item.FilePath;
                // The handler is picked before the transaction opens and outside the try, so an
                // exception from the lookup is not recorded in the result and propagates to the
                // caller.
                ILinkHandler handler = _handlerFactory.GetHandlerByExtension(file);
                // Each file gets its own transaction, so a failing file rolls back only its own
                // changes and earlier files stay committed.
                using (var t = new Transaction(_document, Language.GetItem("addLinksTransaction")))
                {
                    t.Start();
                    try
                    {
                        // This may be a per-item copy, so one item's workset overrides never leak
                        // into the options used for the next item.
                        LinkOptions itemOptions = ApplyItemWorksets(item, options);

                        handler.Add(_document, file, itemOptions);
                        t.Commit();

                        result.SuccessCount++;

                        // The ?. covers null options. Only Revit handlers are queued; other link
                        // kinds added with AddUnloaded are left loaded.
                        if (itemOptions?.OnAddBehavior == OnAddBehaviorType.AddUnloaded
                            && handler is RevitLinkHandler)
                        {
                            unloadQueue.Add((handler, file));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Если выброшено исключение, делаем откат транзакции
                        t.RollBack();
                        // A failed add still lets the loop continue with the next file.
                        result.FailedCount++;
                        // Errors is keyed by file path; the same path given twice keeps the last
                        // error if both attempts fail.
                        result.Errors[file] = GetLocalizedAddLinkErrorMessage(ex);
                    }
                }
            }

            // Unload revit links after the outer add-link transaction is committed.
            foreach ((ILinkHandler Handler, string FilePath) queued in unloadQueue)
            {
                // An unload failure adds to FailedCount after the add was already counted in
                // SuccessCount, so one file can count once in each. Its message replaces any
                // earlier error for that path.
                try
                {
                    UnloadAddedRevitLinkIfNeeded(queued.Handler, queued.FilePath, options);
                }
                catch (Exception ex)
                {
                    result.FailedCount++;
                    result.Errors[queued.FilePath] = GetLocalizedAddLinkErrorMessage(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the caller's options instance itself when the item names no workset. Otherwise
        /// it returns a copy with overrides. For example, TypeWorksetName "Links" that resolves
        /// sets WorksetId and clears PlaceInSameNameWorkset. A name that does not resolve, such as
        /// any name in a non-workshared document, leaves the copy's values as cloned.
        /// </summary>
        private LinkOptions ApplyItemWorksets(LinkAddItem item, LinkOptions options)
        {
            if (string.IsNullOrWhiteSpace(item.TypeWorksetName)
                && string.IsNullOrWhiteSpace(item.InstanceWorksetName))
            {
                return options;
            }

            // The copy protects the options shared by every item in the batch. With null options a
            // default instance is used instead.
            LinkOptions itemOptions = options?.Clone() ?? new LinkOptions();

            WorksetId typeWorksetId = ResolveWorksetIdByName(item.TypeWorksetName);
            if (typeWorksetId != null)
            {
                itemOptions.WorksetId = typeWorksetId;
                // Only an explicit type workset clears this flag; an instance workset alone leaves
                // it as it was.
                itemOptions.PlaceInSameNameWorkset = false;
            }

            WorksetId instanceWorksetId = ResolveWorksetIdByName(item.InstanceWorksetName);
            if (instanceWorksetId != null)
            {
                itemOptions.InstanceWorksetId = instanceWorksetId;
            }

            return itemOptions;
        }

        /// <summary>
        /// Returns null for a blank name or a non-workshared document. Otherwise it prefers an
        /// existing user workset and then falls back to the helper. It runs inside AddLinks'
        /// per-file transaction, so whatever the helper changes is rolled back if that file's add
        /// fails.
        /// </summary>
        private WorksetId ResolveWorksetIdByName(string worksetName)
        {
            if (string.IsNullOrWhiteSpace(worksetName)
                || !_document.IsWorkshared)
            {
                return null;
            }

            // The lookup ignores case, so "links" reuses an existing "Links" workset instead of
            // passing the name on to the helper.
            Workset existing = FindUserWorksetByName(worksetName);
            if (existing != null)
            {
                return existing.Id;
            }

            WorksetId created = WorksetHelper.GetOrCreateUserWorkset(_document, worksetName);
            // Null and InvalidWorksetId are both turned into null, so callers only need a null
            // check.
            return created == null || created == WorksetId.InvalidWorksetId ? null : created;
        }

        private Workset FindUserWorksetByName(string worksetName)
        {
            if (!_document.IsWorkshared)
            {
                return null;
            }

            // Only user worksets are searched. If several names differ only by case, the first one
            // in collector order wins.
            return new FilteredWorksetCollector(_document)
                .OfKind(WorksetKind.UserWorkset)
                .ToWorksets()
                .FirstOrDefault(workset =>
                    string.Equals(workset.Name, worksetName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Swaps one exact Revit message for localized text and passes every other message through
        /// unchanged. A null exception, or a null message, yields an empty string.
        /// </summary>
        private static string GetLocalizedAddLinkErrorMessage(Exception exception)
        {
            // The comparison is ordinal and covers the whole message, so any other wording or
            // language falls through to the raw text.
            if (string.Equals(exception?.Message, LaterRevitVersionErrorText, StringComparison.Ordinal))
            {
                return Language.GetItem("handlerLinkSavedByLaterRevitVersion");
            }

            return exception?.Message ?? string.Empty;
        }

        private void UnloadAddedRevitLinkIfNeeded(ILinkHandler handler, string filePath, LinkOptions options)
        {
            // This checks the options passed to AddLinks, not the per-item copy built by
            // ApplyItemWorksets.
            if (options.OnAddBehavior != OnAddBehaviorType.AddUnloaded)
            {
                return;
            }

            if (handler is not RevitLinkHandler)
            {
                return;
            }

            // This minimal item carries only what the handler receives for the unload. Status is
            // Loaded because the link has just been added.
            var linkItem = new LinkItem
            {
                Name = GetFileName(filePath),
                Type = LinkType.Revit,
                Status = LinkStatusType.Loaded,
                Path = filePath
            };
            // The boolean result is discarded, so an unload that returns false is neither counted
            // nor reported. Only exceptions reach the caller's catch.
            handler.TryUnload(_document, linkItem);
        }

        /// <summary>
        /// For server paths this takes the text after the last '/' of the extracted local path,
        /// e.g. "/Project/Model.rvt" gives "Model.rvt". If there is no slash, the whole local path
        /// is returned. An empty extraction falls back to Path.GetFileName.
        /// </summary>
        private static string GetFileName(string filePath)
        {
            if (RevitServerPathHelper.IsServerPath(filePath))
            {
                string localPath = RevitServerPathHelper.ExtractLocalPath(filePath);
                if (!string.IsNullOrEmpty(localPath))
                {
                    int slashIndex = localPath.LastIndexOf('/');
                    return slashIndex >= 0 ? localPath.Substring(slashIndex + 1) : localPath;
                }
            }

            return Path.GetFileName(filePath);
        }

        /// <inheritdoc/>
        public BulkOperationResult DeleteLinks(IEnumerable<LinkItem> items)
        {
            // This is the only bulk operation that runs inside one shared transaction, and it has
            // no skip rule. Because ProcessItems catches each item's exception, a failed delete
            // does not undo the others; the transaction commits whatever succeeded.
            return ExecuteBulkOperation(
                items,
                Language.GetItem("deleteLinksTransaction"),
                (handler, item) => handler.TryDelete(_document, item));
        }

        /// <inheritdoc/>
        public BulkOperationResult LoadLinks(IEnumerable<LinkItem> items)
        {
            // Links already loaded and links whose file is not found are counted as skipped and
            // never reach the handler. No outer transaction is opened.
            return ExecuteBulkOperation(
                items,
                Language.GetItem("loadLinksTransaction"),
                (handler, item) => handler.TryLoad(_document, item),
                item => item.Status == LinkStatusType.Loaded || item.Status == LinkStatusType.NotFound,
                useTransaction: false);
        }

        /// <inheritdoc/>
        public BulkOperationResult UnloadLinks(IEnumerable<LinkItem> items)
        {
            // Only NotFound items are skipped, so items that are already unloaded are still passed
            // to the handler.
            return ExecuteBulkOperation(
                items,
                Language.GetItem("unloadLinksTransaction"),
                (handler, item) => handler.TryUnload(_document, item),
                item => item.Status == LinkStatusType.NotFound,
                useTransaction: false);
        }

        /// <inheritdoc/>
        public BulkOperationResult UnloadLinksLocally(IEnumerable<LinkItem> items)
        {
            // Items already unloaded or not found are skipped before the handler is called.
            return ExecuteBulkOperation(
                items,
                Language.GetItem("unloadLocallyLinksTransaction"),
                (handler, item) => handler.TryUnloadLocally(_document, item),
                item => item.Status == LinkStatusType.Unloaded || item.Status == LinkStatusType.NotFound,
                useTransaction: false);
        }

        /// <inheritdoc/>
        public BulkOperationResult ReloadLinks(IEnumerable<LinkItem> items)
        {
            // Only missing files are skipped; loaded and unloaded links are both handed to the
            // handler.
            return ExecuteBulkOperation(
                items,
                Language.GetItem("reloadLinksTransaction"),
                (handler, item) => handler.TryReload(_document, item),
                item => item.Status == LinkStatusType.NotFound,
                useTransaction: false);
        }

        /// <inheritdoc/>
        public BulkOperationResult UpdatePaths(IEnumerable<(LinkItem Item, string NewPath)> updates)
        {
            // Materializing the list enumerates the input only once. A null sequence throws here,
            // before any path changes.
            List<(LinkItem Item, string NewPath)> updateList = updates.ToList();
            var pathMap = new Dictionary<LinkItem, string>(updateList.Count);
            foreach ((LinkItem linkItem, string newPath) in updateList)
            {
                // The map is keyed by LinkItem equality, so an item listed twice is processed
                // once, with the last path given.
                pathMap[linkItem] = newPath;
            }

            // There is no skip rule, so every mapped item is sent to the handler with its
            // looked-up path.
            var result = ExecuteBulkOperation(
                pathMap.Keys,
                Language.GetItem("rewritePathText"),
                (handler, item) => handler.TryUpdatePath(_document, item, pathMap[item]),
                useTransaction: false);

            return result;
        }

        /// <summary>
        /// Runs one operation over a batch. With useTransaction set, the whole batch shares one
        /// transaction, and it commits even when some items failed, because per-item exceptions are
        /// caught inside.
        /// </summary>
        private BulkOperationResult ExecuteBulkOperation(
            IEnumerable<LinkItem> items,
            string transactionName,
            Func<ILinkHandler, LinkItem, bool> operation,
            Func<LinkItem, bool> skipCondition = null,
            bool useTransaction = true)
        {
            var result = new BulkOperationResult();
            // Materialized so a lazy sequence is enumerated once, before any transaction starts.
            List<LinkItem> list = items.ToList();

            if (useTransaction)
            {
                using (var trans = new Transaction(_document, transactionName))
                {
                    trans.Start();
                    ProcessItems(list, operation, skipCondition, result);
                    trans.Commit();
                }
            }
            else
            {
                ProcessItems(list, operation, skipCondition, result);
            }

            return result;
        }

        /// <summary>
        /// Each item adds one to exactly one counter: skipped when the skip rule holds or the
        /// handler returns false, success when it returns true, failed when it throws. For example,
        /// one NotFound item, one true result and one exception give Skipped 1, Success 1, Failed
        /// 1.
        /// </summary>
        private void ProcessItems(List<LinkItem> items, Func<ILinkHandler, LinkItem, bool> operation, Func<LinkItem, bool> skipCondition, BulkOperationResult result)
        {
            foreach (LinkItem item in items)
            {
                try
                {
                    // Comparing with true treats a null skip rule, whose ?. call yields null, as
                    // "do not skip".
                    if (skipCondition?.Invoke(item) == true)
                    {
                        result.SkippedCount++;
                        continue;
                    }

                    var handler = _handlerFactory.GetHandler(item);
                    if (operation(handler, item))
                    {
                        result.SuccessCount++;
                    }
                    else
                    {
                        result.SkippedCount++;
                    }
                }
                catch (Exception ex)
                {
                    // A closed-workset error, matched by substring, gets localized text. This
                    // format and this logger entry are used for every bulk operation, and, unlike
                    // AddLinks, messages are not stored in result.Errors.
                    string message = ex.Message.Contains("is in a closed workset")
                        ? Language.GetItem("rewritePathClosedWorksetError")
                        : ex.Message;

                    Logger.Instance.AddError(string.Format(Language.GetItem("rewritePathErrorFormat"), item.Name, message));
                    result.FailedCount++;
                }
            }
        }

        /// <inheritdoc/>
        public OperationResult ChangeTypeWorkset(LinkItem item, WorksetId newWorksetId)
        {
            // The checks run in order: item, workset id, then worksharing. Each one fails before
            // any transaction is opened.
            if (item == null)
            {
                return OperationResult.Failure(Language.GetItem("linkItemNullError"));
            }

            if (newWorksetId == null || newWorksetId == WorksetId.InvalidWorksetId)
            {
                return OperationResult.Failure(Language.GetItem("worksetInvalidIdError"));
            }

            if (!_document.IsWorkshared)
            {
                return OperationResult.Failure(Language.GetItem("documentNotWorksharedError"));
            }

            using (var transaction = new Transaction(_document, Language.GetItem("changeTypeWorksetTransaction")))
            {
                try
                {
                    transaction.Start();

                    // Only Revit and CAD link types are looked up; any other type yields null and
                    // is reported as not found.
                    Element linkType = item.Type switch
                    {
                        LinkType.Revit => FindRevitLinkTypeByName(item.Name),
                        LinkType.Cad => FindCadLinkTypeByName(item.Name),
                        _ => null
                    };

                    if (linkType == null)
                    {
                        // Nothing has been modified yet, so the rollback only closes the started
                        // transaction before returning the failure.
                        transaction.RollBack();
                        return OperationResult.Failure(string.Format(Language.GetItem("linkTypeNotFoundFormat"), item.Name));
                    }

                    WorksetHelper.Assign(linkType, newWorksetId);
                    transaction.Commit();

                    return OperationResult.Success();
                }
                catch (Exception ex)
                {
                    // Any exception from lookup or assignment undoes the whole change, and its raw
                    // message is returned.
                    transaction.RollBack();
                    return OperationResult.Failure(ex.Message);
                }
            }
        }

        /// <inheritdoc/>
        public OperationResult ChangeInstanceWorkset(LinkItem item, WorksetId newWorksetId)
        {
            if (item == null)
            {
                return OperationResult.Failure(Language.GetItem("linkItemNullError"));
            }

            if (newWorksetId == null || newWorksetId == WorksetId.InvalidWorksetId)
            {
                return OperationResult.Failure(Language.GetItem("worksetInvalidIdError"));
            }

            if (!_document.IsWorkshared)
            {
                return OperationResult.Failure(Language.GetItem("documentNotWorksharedError"));
            }

            using (var transaction = new Transaction(_document, Language.GetItem("changeInstanceWorksetTransaction")))
            {
                try
                {
                    transaction.Start();

                    // Every instance of the named type moves to the new workset. False means
                    // either the type or any instance of it is missing, and both cases get the
                    // same message.
                    var instancesChanged = item.Type switch
                    {
                        LinkType.Revit => ChangeRevitLinkInstanceWorksets(item.Name, newWorksetId),
                        LinkType.Cad => ChangeCadLinkInstanceWorksets(item.Name, newWorksetId),
                        _ => false
                    };

                    if (!instancesChanged)
                    {
                        transaction.RollBack();
                        return OperationResult.Failure(string.Format(Language.GetItem("linkInstancesNotFoundFormat"), item.Name));
                    }

                    transaction.Commit();
                    return OperationResult.Success();
                }
                catch (Exception ex)
                {
                    transaction.RollBack();
                    return OperationResult.Failure(ex.Message);
                }
            }
        }

        /// <inheritdoc/>
        public void RefreshLinkWorksetData(LinkItem item)
        {
            // Updates the item in place. For a null item or a non-workshared document it returns
            // without touching anything.
            if (item == null || !_document.IsWorkshared)
            {
                return;
            }

            Element typeElement = item.Type switch
            {
                LinkType.Revit => FindRevitLinkTypeByName(item.Name),
                LinkType.Cad => FindCadLinkTypeByName(item.Name),
                _ => null
            };

            // If the type is not found, WorksetName keeps its previous value. The instance fields
            // below are recomputed regardless.
            if (typeElement != null)
            {
                item.WorksetName = WorksetHelper.GetWorksetName(typeElement);
            }

            List<string> instanceWorksets = item.Type switch
            {
                LinkType.Revit => GetRevitLinkInstanceWorksets(item.Name),
                LinkType.Cad => GetCadLinkInstanceWorksets(item.Name),
                _ => new List<string>()
            };

            // Only the display text from the helper's tuple is kept. FirstInstanceWorksetName
            // falls back to an empty string when no instances exist.
            item.InstanceWorksetName = WorksetHelper.CreateInstanceWorksetDisplay(instanceWorksets).Item1;
            item.FirstInstanceWorksetName = instanceWorksets.FirstOrDefault() ?? string.Empty;
            item.WorksetToolTip = WorksetHelper.CreateLinkWorksetToolTip(
                item.WorksetName,
                instanceWorksets);
        }

        /// <inheritdoc/>
        public IReadOnlyList<LinkWorksetItem> GetLinkWorksets(LinkItem item)
        {
            // Link worksets are offered only for Revit links. A null result from the handler is
            // normalized to an empty array.
            if (item == null || item.Type != LinkType.Revit)
            {
                return Array.Empty<LinkWorksetItem>();
            }

            var handler = _handlerFactory.GetHandler(item);
            return handler.CollectLinkWorksets(_document, item) ?? Array.Empty<LinkWorksetItem>();
        }

        /// <inheritdoc/>
        public OperationResult ApplyLinkWorksets(LinkItem item, IReadOnlyCollection<WorksetId> openWorksetIds)
        {
            if (item == null)
            {
                return OperationResult.Failure(Language.GetItem("linkItemNullError"));
            }

            if (item.Type != LinkType.Revit)
            {
                return OperationResult.Failure(Language.GetItem("linkWorksetsOnlyRevitError"));
            }

            // No transaction is opened here; the call goes straight to the handler. A false result
            // becomes a generic localized failure, and an exception becomes its own message.
            try
            {
                var handler = _handlerFactory.GetHandler(item);
                return handler.TryApplyLinkWorksets(_document, item, openWorksetIds)
                    ? OperationResult.Success()
                    : OperationResult.Failure(Language.GetItem("linkWorksetsApplyFailedError"));
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Matching is exact and ordinal, unlike the case-insensitive workset lookup. LinkItem.Name
        /// must equal the type name, and the first match in collector order is used.
        /// </summary>
        private RevitLinkType FindRevitLinkTypeByName(string linkName)
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(RevitLinkType))
                .Cast<RevitLinkType>()
                .FirstOrDefault(t => string.Equals(t.Name, linkName, StringComparison.Ordinal));
        }

        private CADLinkType FindCadLinkTypeByName(string linkName)
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(CADLinkType))
                .Cast<CADLinkType>()
                .FirstOrDefault(t => string.Equals(t.Name, linkName, StringComparison.Ordinal));
        }

        /// <summary>
        /// The result becomes true as soon as one instance is reassigned. A missing type or zero
        /// instances returns false, which the caller reports as not found.
        /// </summary>
        private bool ChangeRevitLinkInstanceWorksets(string linkName, WorksetId worksetId)
        {
            var worksetChanged = false;
            RevitLinkType linkType = FindRevitLinkTypeByName(linkName);
            if (linkType == null)
            {
                return false;
            }

            // The matching instances are collected into a list before any of them is reassigned.
            List<RevitLinkInstance> instances = new FilteredElementCollector(_document)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .Where(i => i.GetTypeId() == linkType.Id)
                .ToList();

            foreach (var instance in instances)
            {
                WorksetHelper.Assign(instance, worksetId);
                worksetChanged = true;
            }

            return worksetChanged;
        }

        private bool ChangeCadLinkInstanceWorksets(string linkName, WorksetId worksetId)
        {
            var worksetChanged = false;
            CADLinkType linkType = FindCadLinkTypeByName(linkName);
            if (linkType == null)
            {
                return false;
            }

            // IsLinked keeps only linked CAD instances of this type and leaves non-linked imports
            // of it untouched.
            List<ImportInstance> instances = new FilteredElementCollector(_document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .Where(i => i.IsLinked && i.GetTypeId() == linkType.Id)
                .ToList();

            foreach (var instance in instances)
            {
                WorksetHelper.Assign(instance, worksetId);
                worksetChanged = true;
            }

            return worksetChanged;
        }

        /// <summary>
        /// Returns one workset name per instance, keeping duplicates in collector order and
        /// dropping empty names. A missing type gives an empty list.
        /// </summary>
        private List<string> GetRevitLinkInstanceWorksets(string linkName)
        {
            RevitLinkType linkType = FindRevitLinkTypeByName(linkName);
            if (linkType == null)
            {
                return new List<string>();
            }

            return new FilteredElementCollector(_document)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .Where(instance => instance.GetTypeId() == linkType.Id)
                .Select(WorksetHelper.GetWorksetName)
                .Where(name => !string.IsNullOrEmpty(name))
                .ToList();
        }

        /// <summary>
        /// Like the Revit version, but only linked import instances are counted, so non-linked
        /// imports of the same type are left out.
        /// </summary>
        private List<string> GetCadLinkInstanceWorksets(string linkName)
        {
            CADLinkType linkType = FindCadLinkTypeByName(linkName);
            if (linkType == null)
            {
                return new List<string>();
            }

            return new FilteredElementCollector(_document)
                .OfClass(typeof(ImportInstance))
                .Cast<ImportInstance>()
                .Where(instance => instance.IsLinked && instance.GetTypeId() == linkType.Id)
                .Select(WorksetHelper.GetWorksetName)
                .Where(name => !string.IsNullOrEmpty(name))
                .ToList();
        }
    }
}
