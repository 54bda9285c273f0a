/*
 * Keeps a per-document map from action id strings to action keys, seeded at construction with
 * three built-in batch actions that delete, ungroup or unpin elements by id. Each built-in action
 * tries every id in its collection and turns a per-element exception into a failure snapshot
 * instead of stopping. When anything failed, it throws one FailureSnapshotsException at the end.
 * TryGet rejects blank ids, Get turns a miss into KeyNotFoundException, and the three shortcut
 * properties read through Get.
 */
using miveNix.Services.Failures.Exceptions;
using miveNix.Services.Failures.Models;

namespace miveNix.Services.Failures.Actions;

internal sealed class ActionKeyRegistry
{
    /// <summary>
    /// The delegates created below capture this field, so every built-in action works on the
    /// document passed to the constructor.
    /// </summary>
    private readonly Document _document;
    /// <summary>
    /// Keyed by ElementActionKey.ActionId with the default ordinal comparer, so id lookups are
    /// case-sensitive.
    /// </summary>
    private readonly Dictionary<string, ElementActionKey> _actionKeys = new();

    internal ActionKeyRegistry(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));

        RegisterBuiltInKeys();
    }

    /// <summary>
    /// These properties resolve by id on every read, and Register overwrites by id, so registering
    /// another key under a built-in id changes what they return.
    /// </summary>
    internal ElementActionKey RemoveByIdsKey => Get(BuiltInActionId.RemoveByIds.ToString());
    internal ElementActionKey UngroupByIdsKey => Get(BuiltInActionId.UngroupByIds.ToString());
    internal ElementActionKey UnpinByIdsKey => Get(BuiltInActionId.UnpinByIds.ToString());

    internal bool TryGet(string actionId, out ElementActionKey key)
    {
        // A blank id throws here rather than returning false, so callers of TryGet and Get must
        // pass a real id.
        if (string.IsNullOrWhiteSpace(actionId))
        {
            throw new ArgumentException("Action id cannot be null or whitespace", nameof(actionId));
        }

        return _actionKeys.TryGetValue(actionId, out key);
    }

    internal ElementActionKey Get(string actionId)
    {
        if (!TryGet(actionId, out var key))
        {
            throw new KeyNotFoundException($"Action key '{actionId}' is not registered.");
        }

        return key;
    }

    internal void Register(ElementActionKey key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        // Indexer assignment means a duplicate ActionId silently replaces the earlier key instead
        // of throwing.
        _actionKeys[key.ActionId] = key;
    }

    private ElementActionKey CreateRemoveByIdsKey()
    {
        return ElementActionKey.CreateKey(
            BuiltInActionId.RemoveByIds.ToString(),
            (IReadOnlyCollection<ElementId> elementIdsToRemove) =>
            {
                var failureSnapshots = new List<FailureSnapshot>();

                // Continuing past a failure lets every id be attempted. For ids A, B and C where
                // deleting B throws, A and C are still deleted and a single exception reports B's
                // snapshot.
                foreach (var failingElementId in elementIdsToRemove)
                {
                    try
                    {
                        _document.Delete(failingElementId);
                    }
                    catch (Exception ex)
                    {
                        failureSnapshots.Add(
                            FailureSnapshot.FromException(ex, failingElementId));
                    }
                }

                if (failureSnapshots.Count > 0)
                {
                    throw new FailureSnapshotsException(failureSnapshots);
                }
            });
    }

    private ElementActionKey CreateUngroupByIdsKey()
    {
        return ElementActionKey.CreateKey(
            BuiltInActionId.UngroupByIds.ToString(),
            (IReadOnlyCollection<ElementId> groupIdsToUngroup) =>
            {
                var failureSnapshots = new List<FailureSnapshot>();

                foreach (var groupElementId in groupIdsToUngroup)
                {
                    try
                    {
                        // Ids that resolve to nothing, or to an element that is not a group, are
                        // skipped without a snapshot.
                        if (_document.GetElement(groupElementId) is Group group)
                        {
                            group.UngroupMembers();
                        }
                    }
                    catch (Exception ex)
                    {
                        failureSnapshots.Add(
                            FailureSnapshot.FromException(ex, groupElementId));
                    }
                }

                if (failureSnapshots.Count > 0)
                {
                    throw new FailureSnapshotsException(failureSnapshots);
                }
            });
    }

    private ElementActionKey CreateUnpinByIdsKey()
    {
        return ElementActionKey.CreateKey(
            BuiltInActionId.UnpinByIds.ToString(),
            (IReadOnlyCollection<ElementId> pinnedElementIds) =>
            {
                var failureSnapshots = new List<FailureSnapshot>();

                foreach (var pinnedElementId in pinnedElementIds)
                {
                    try
                    {
                        var element = _document.GetElement(pinnedElementId);

                        // Missing elements are skipped, and the Pinned check avoids writing to
                        // elements that are already unpinned.
                        if (element == null)
                        {
                            continue;
                        }

                        if (element.Pinned)
                        {
                            element.Pinned = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        failureSnapshots.Add(
                            FailureSnapshot.FromException(ex, pinnedElementId));
                    }
                }

                if (failureSnapshots.Count > 0)
                {
                    throw new FailureSnapshotsException(failureSnapshots);
                }
            });
    }

    private void RegisterBuiltInKeys()
    {
        // Runs from the constructor, so the three shortcut properties can resolve as soon as the
        // registry exists.
        Register(CreateRemoveByIdsKey());
        Register(CreateUngroupByIdsKey());
        Register(CreateUnpinByIdsKey());
    }
}
