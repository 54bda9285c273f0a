/*
 * Keeps clash results and groups in step with stored records (done mark, who marked it, user
 * comment) held by a DataStorageService that ReadAll creates on first use. ReadAll reads storage
 * and copies records onto every result from the supplied provider. ApplyDocumentChanges re-applies
 * only results whose keys storage reports as affected. A tracked result that changes IsMarkedDone
 * or UserComment triggers Save, which writes or deletes the record inside RenbeRiaEvent.Run. An
 * uncommitted write rolls the result back to the stored values. Handlers are detached while values
 * are copied in, so applying records never writes them back.
 */
namespace obnoTro.Service.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia;
    using Model;

    public class ClashRecordCoordinator
    {
        private readonly Document _doc;
        /// <summary>
        /// Supplies the current result set on demand; a null return is treated as empty.
        /// </summary>
        private readonly Func<IEnumerable<ClashResult>> _allClashResults;
        private DataStorageService _dataStorageService;

        public ClashRecordCoordinator(Document doc, Func<IEnumerable<ClashResult>> allClashResults)
        {
            _doc = doc;
            _allClashResults = allClashResults;
        }

        public event EventHandler<ClashRecordChangedEventArgs> RecordChanged;

        public event EventHandler RecordsApplied;

        public bool IsStorageInitialized => _dataStorageService != null;

        /// <summary>
        /// Reports true while storage does not exist yet.
        /// </summary>
        public bool IsStorageModificationProcessing => _dataStorageService?.DataStorageModificationIsProcessing ?? true;

        public IReadOnlyList<ElementId> DataStorageIds => _dataStorageService?.DataStorageIds ?? new List<ElementId>();

        public bool IsLinkedDocument(Document document) => _dataStorageService?.IsLinkedDocument(document) ?? false;

        public bool IsRegistered(Document document) => _dataStorageService?.IsRegistered(document) ?? false;

        /// <summary>
        /// Until ReadAll has run once, ApplyDocumentChanges and ApplyToGroups return early, and
        /// ApplyToResults clears results as if no records were stored.
        /// </summary>
        public void ReadAll()
        {
            EnsureStorage();
            _dataStorageService.ReadAll();
            ApplyToResults(_allClashResults() ?? Array.Empty<ClashResult>());
        }

        public void ApplyDocumentChanges(Document document, IEnumerable<ElementId> addedOrModified, IEnumerable<ElementId> deleted)
        {
            if (_dataStorageService == null)
                return;

            // Only results whose Guid is among the reported keys are re-applied. RecordsApplied
            // still fires when none match.
            var affectedKeys = _dataStorageService.ApplyDocumentChanges(document, addedOrModified, deleted);
            ApplyToResults((_allClashResults() ?? Array.Empty<ClashResult>()).Where(r => affectedKeys.Contains(r.Guid)));
        }

        public void Track(ClashResult clashResult)
        {
            if (clashResult == null)
                return;

            // Removing before adding keeps a single subscription when Track is called again for
            // the same result.
            clashResult.PropertyChanged -= OnStorableRecordChanged;
            clashResult.PropertyChanged += OnStorableRecordChanged;
        }

        public void ApplyToResults(IEnumerable<ClashResult> clashResults)
        {
            foreach (var clashResult in clashResults ?? Array.Empty<ClashResult>())
            {
                // Detaching the handler while stored values are copied in stops those assignments
                // from calling Save. Reattaching it afterwards also starts tracking results that
                // were not tracked before.
                clashResult.PropertyChanged -= OnStorableRecordChanged;
                ApplySavedDataToClashResult(clashResult);
                clashResult.PropertyChanged += OnStorableRecordChanged;
            }

            RecordsApplied?.Invoke(this, EventArgs.Empty);
        }

        public void ApplyToGroups(IEnumerable<ClashGroup> clashGroups)
        {
            if (_dataStorageService == null)
                return;

            foreach (var clashGroup in clashGroups ?? Array.Empty<ClashGroup>())
            {
                if (clashGroup == null || string.IsNullOrEmpty(clashGroup.Guid))
                    continue;

                var record = _dataStorageService.GetHostRecord(clashGroup.Guid);
                // Groups take only their comment from the host record; a missing record or empty
                // comment gives null.
                clashGroup.UserComment = Normalize(record?.UserComment);
            }
        }

        public void Save(ClashNode node, string changedPropertyName = null)
        {
            if (node == null || string.IsNullOrEmpty(node.Guid))
                return;

            // Values are read from the node before RenbeRiaEvent.Run, and the work inside uses
            // these captured values.
            var key = node.Guid;
            var isMarked = node is ClashResult clashResult && clashResult.IsMarkedDone;
            var whoMarked = (node as ClashResult)?.WhoMarkedDone;
            var userComment = node.UserComment;
            var isMarkedDoneChanged = changedPropertyName == nameof(ClashResult.IsMarkedDone);

            RenbeRiaEvent.Run(() =>
            {
                if (_dataStorageService == null)
                    return;

                // A record that is neither marked done nor commented carries nothing, so it is
                // deleted instead of saved. For example, clearing the comment of an unmarked
                // result removes its record.
                if (!isMarked && string.IsNullOrEmpty(userComment))
                {
                    _dataStorageService.Delete(key);
                }
                else
                {
                    var transactionStatus = _dataStorageService.SaveOne(new ExtStorageRecord
                    {
                        Key = key,
                        IsMarkedDone = isMarked,
                        WhoMarkedDone = whoMarked,
                        UserComment = userComment
                    });

                    // If the save transaction does not commit, a result is reset to the stored
                    // record, or to unmarked with no comment when none exists, with its handler
                    // detached so the reset isn't saved again. RecordChanged then reports the
                    // restored values. Groups are left unchanged.
                    if (transactionStatus != TransactionStatus.Committed)
                    {
                        if (node is not ClashResult clashResult)
                            return;

                        var storedRecord = _dataStorageService.ReadOne(key);
                        clashResult.PropertyChanged -= OnStorableRecordChanged;
                        clashResult.IsMarkedDone = storedRecord?.IsMarkedDone ?? false;
                        clashResult.WhoMarkedDone = storedRecord?.WhoMarkedDone;
                        clashResult.UserComment = storedRecord?.UserComment;
                        clashResult.PropertyChanged += OnStorableRecordChanged;

                        RecordChanged?.Invoke(
                            this,
                            new ClashRecordChangedEventArgs(key, clashResult.IsMarkedDone, clashResult.WhoMarkedDone, clashResult.UserComment));
                        return;
                    }
                }

                // After a delete or a committed save, RecordChanged fires only when the done mark
                // itself changed and the node is a result; comment edits raise nothing.
                if (isMarkedDoneChanged && node is ClashResult)
                {
                    RecordChanged?.Invoke(
                        this,
                        new ClashRecordChangedEventArgs(key, isMarked, whoMarked, userComment));
                }
            });
        }

        private void EnsureStorage()
        {
            if (_dataStorageService == null)
                _dataStorageService = new DataStorageService(_doc);
        }

        /// <summary>
        /// Host record values overwrite the result, with empty strings turned into null. Without a
        /// host record all three values are cleared, so nothing from an earlier read survives.
        /// </summary>
        private void ApplySavedDataToClashResult(ClashResult clashResult)
        {
            var hostRecord = _dataStorageService?.GetHostRecord(clashResult.Guid);
            if (hostRecord != null)
            {
                clashResult.IsMarkedDone = hostRecord.IsMarkedDone;
                clashResult.WhoMarkedDone = Normalize(hostRecord.WhoMarkedDone);
                clashResult.UserComment = Normalize(hostRecord.UserComment);
            }
            else
            {
                clashResult.IsMarkedDone = false;
                clashResult.WhoMarkedDone = null;
                clashResult.UserComment = null;
            }

            var linkedRecords = _dataStorageService?.GetLinkRecords(clashResult.Guid);
            // Link records are kept only when there is at least one; an empty or missing list
            // becomes null.
            clashResult.DataSavedInLinks = linkedRecords is { Count: > 0 } ? linkedRecords : null;
        }

        private void OnStorableRecordChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the done mark and the comment are saved; every other property change
            // is ignored.
            if (e.PropertyName != nameof(ClashResult.IsMarkedDone) &&
                e.PropertyName != nameof(ClashResult.UserComment))
            {
                return;
            }

            if (sender is ClashNode node)
            {
                Save(node, e.PropertyName);
            }
        }

        private static string Normalize(string value) => string.IsNullOrEmpty(value) ? null : value;
    }
}
