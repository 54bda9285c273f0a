/*
 * Reshapes lists of failure snapshots in several passes: merging duplicates, giving each failing
 * element to a single snapshot by priority, splitting snapshots in half, building grouped user
 * messages, and copying the user's decisions back. CollapseSameSnapshots and
 * BisectFailureSnapshots rewrite the given list in place. NormalizeFailureSnapshots edits the
 * snapshots' failing ids and returns a new list. BuildUserMessages makes view models that refer to
 * snapshots by FailureSnapshotId, and ApplyMessageResolutions uses those ids to write each
 * message's ProcessingDecision back onto matching snapshots.
 */
using miveNix.Services.Failures.Models;
using miveNix.Services.Failures.ViewModels;

namespace miveNix.Services.Failures.Extensions;

public static class FailureCollectionExtensions
{
    /// <summary>
    /// Merges snapshots that share definition, level, description text, resolution caption, action
    /// id and secondary flag, taking the union of their failing and additional ids. For example,
    /// failing sets {1,2} and {2,3} become one snapshot with {1,2,3}.
    /// </summary>
    public static void CollapseSameSnapshots(
        this List<FailureSnapshot> failureSnapshots)
    {
        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        if (failureSnapshots.Count == 0)
        {
            return;
        }

        // Group failure snapshots by a composite key that captures failure identity.
        var groupedSnapshots = failureSnapshots
            .GroupBy(snapshot => new
            {
                snapshot.DefinitionId,
                snapshot.Level,
                snapshot.DescriptionText,
                snapshot.ResolutionActionCaption,
                snapshot.FailureActionId,
                snapshot.IsSecondary
            })
            .ToList();

        // The groups were materialized by ToList above, so clearing the source list leaves them
        // intact; a deferred query would see an empty list here.
        failureSnapshots.Clear();

        foreach (var group in groupedSnapshots)
        {
            // ShortDescription and HasResolutions are taken from the first snapshot in each group
            // because they are not part of the key. ProcessingDecision, HandlingGroup and
            // PrepareTasks are not copied to the merged snapshot.
            var representativeSnapshot = group.First();

            var combinedFailingElementIds = group
                .SelectMany(failureSnapshot => failureSnapshot.FailingElementIds)
                .ToHashSet();

            var combinedAdditionalElementIds = group
                .SelectMany(failureSnapshot => failureSnapshot.AdditionalElementIds)
                .ToHashSet();

            failureSnapshots.Add(
                new FailureSnapshot(
                    representativeSnapshot.DefinitionId,
                    representativeSnapshot.Level,
                    representativeSnapshot.ShortDescription,
                    representativeSnapshot.DescriptionText,
                    combinedFailingElementIds,
                    combinedAdditionalElementIds,
                    representativeSnapshot.HasResolutions,
                    representativeSnapshot.ResolutionActionCaption)
                {
                    FailureActionId = representativeSnapshot.FailureActionId,
                    IsSecondary = representativeSnapshot.IsSecondary
                });
        }
    }

    /// <summary>
    /// Returns false with an empty list when there are no snapshots. Otherwise it makes one message
    /// per definition, level and description group. The message's element list joins failing and
    /// additional ids without duplicates, and its snapshot id set lets decisions be routed back
    /// later.
    /// </summary>
    public static bool BuildUserMessages(
        this List<FailureSnapshot> failureSnapshots,
        Document document,
        out List<FailureUserMessageViewModel> userMessages)
    {
        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        userMessages = new List<FailureUserMessageViewModel>();

        if (failureSnapshots.Count == 0)
        {
            return false;
        }

        var groupedSnapshots = failureSnapshots
            .GroupBy(snapshot => new
            {
                snapshot.DefinitionId,
                snapshot.Level,
                snapshot.DescriptionText
            });

        foreach (var group in groupedSnapshots)
        {
            var representativeSnapshot = group.First();

            var combinedElementIds = group.SelectMany(snapshot => snapshot.FailingElementIds)
                .Concat(group.SelectMany(snapshot => snapshot.AdditionalElementIds)).ToHashSet();

            var snapshotIds = group
                .Select(snapshot => snapshot.FailureSnapshotId)
                .ToHashSet();

            userMessages.Add(
                new FailureUserMessageViewModel(
                    representativeSnapshot.Level,
                    representativeSnapshot.ShortDescription,
                    representativeSnapshot.DescriptionText,
                    combinedElementIds.ToList(),
                    representativeSnapshot.ResolutionActionCaption,
                    representativeSnapshot.HasResolutions,
                    snapshotIds));
        }

        // Any non-empty input yields at least one group, so this is true whenever execution
        // reaches here.
        return userMessages.Count > 0;
    }

    public static void ApplyMessageResolutions(
        this List<FailureUserMessageViewModel> failureMessages,
        List<FailureSnapshot> failureSnapshots)
    {
        if (failureMessages == null)
        {
            throw new ArgumentNullException(nameof(failureMessages));
        }

        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        if (failureSnapshots.Count == 0)
        {
            return;
        }

        // ToDictionary throws ArgumentException if two snapshots share a FailureSnapshotId.
        var snapshotLookup = failureSnapshots
            .ToDictionary(snapshot => snapshot.FailureSnapshotId);

        foreach (var userMessage in failureMessages)
        {
            foreach (var snapshotGuid in userMessage.FailureSnapshotGuids)
            {
                // Ids with no matching snapshot are skipped. If one snapshot id appears in several
                // messages, the decision from the last of those messages is the one kept.
                if (!snapshotLookup.TryGetValue(snapshotGuid, out var failureSnapshot))
                {
                    continue;
                }

                failureSnapshot.ProcessingDecision = userMessage.ProcessingDecision;
            }
        }
    }

    /// <summary>
    /// Leaves each failing element id in only the highest-priority snapshot that lists it.
    /// Snapshots left with no failing ids are dropped, and snapshots that never had any are
    /// appended after the rest.
    /// </summary>
    public static List<FailureSnapshot> NormalizeFailureSnapshots(
        this List<FailureSnapshot> failureSnapshots)
    {
        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        if (failureSnapshots.Count == 0)
        {
            return failureSnapshots;
        }

        var snapshotsWithoutElements = failureSnapshots
            .Where(snapshot => snapshot.FailingElementIds == null || snapshot.FailingElementIds.Count == 0)
            .ToList();

        var snapshotsWithElements = failureSnapshots
            .Where(snapshot => snapshot.FailingElementIds != null && snapshot.FailingElementIds.Count > 0)
            .ToList();

        if (snapshotsWithElements.Count == 0)
        {
            // Every snapshot lacks failing ids here, so the result holds the same snapshots in
            // their original order.
            return snapshotsWithoutElements;
        }

        var elementToSnapshotLookup = new Dictionary<ElementId, List<FailureSnapshot>>();

        foreach (var failureSnapshot in snapshotsWithElements)
        {
            foreach (var failingElementId in failureSnapshot.FailingElementIds)
            {
                if (!elementToSnapshotLookup.TryGetValue(failingElementId, out var snapshotsForElement))
                {
                    snapshotsForElement = new List<FailureSnapshot>();
                    elementToSnapshotLookup[failingElementId] = snapshotsForElement;
                }

                snapshotsForElement.Add(failureSnapshot);
            }
        }

        foreach (var elementEntry in elementToSnapshotLookup)
        {
            var elementId = elementEntry.Key;
            var snapshotsForElement = elementEntry.Value;

            if (snapshotsForElement.Count <= 1)
            {
                continue;
            }

            // OrderBy is stable, so on equal priority the snapshot met first in the input keeps
            // the element. For example, an element listed by a pinned-failure snapshot (priority
            // 3) and a rollback snapshot (priority 4) stays only with the pinned one.
            var snapshotWithHighestPriority = snapshotsForElement
                .OrderBy(GetPriority)
                .First();

            foreach (var snapshot in snapshotsForElement)
            {
                if (snapshot.FailureSnapshotId == snapshotWithHighestPriority.FailureSnapshotId)
                {
                    continue;
                }

                // The loop enumerates the lookup, not these id sets, so removing from a snapshot's
                // set here does not disturb the iteration.
                snapshot.FailingElementIds.Remove(elementId);
            }
        }

        var snapshotsWithRemainingElements = snapshotsWithElements
            .Where(snapshot => snapshot.FailingElementIds.Count > 0)
            .ToList();

        return snapshotsWithRemainingElements
            .Concat(snapshotsWithoutElements)
            .ToList();
    }

    /// <summary>
    /// A lower number wins in NormalizeFailureSnapshots, in this order: exceptions, elements owned
    /// by others, in-group, pinned, then rollback failures. Any other definition gets 10 and loses
    /// to all of them.
    /// </summary>
    private static int GetPriority(FailureSnapshot failureSnapshot)
    {
        return failureSnapshot switch
        {
            { DefinitionId: var id } when id == CustomFailureIds.Exceptions
                => 0,
            { DefinitionId: var id } when id == BuiltInFailures.EditingFailures.OwnedByOther
                => 1,
            { DefinitionId: var id } when id == CustomFailureIds.InGroupFailures
                => 2,
            { DefinitionId: var id } when id == CustomFailureIds.PinnedFailures
                => 3,
            { DefinitionId: var id } when id == CustomFailureIds.RollbackElements
                => 4,
            _ => 10
        };
    }

    /// <summary>
    /// Replaces each snapshot that has two or more failing ids with two clones, one holding each
    /// half, and keeps smaller snapshots as they are. Null entries are dropped. For example, 5 ids
    /// give splitIndex 2, producing halves of 2 and 3 ids.
    /// </summary>
    public static void BisectFailureSnapshots(
        this List<FailureSnapshot> failureSnapshots)
    {
        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        if (failureSnapshots.Count == 0)
        {
            return;
        }

        var bisectedSnapshots = new List<FailureSnapshot>();

        foreach (var snapshot in failureSnapshots)
        {
            if (snapshot == null)
            {
                continue;
            }

            if (snapshot.FailingElementIds == null || snapshot.FailingElementIds.Count < 2)
            {
                bisectedSnapshots.Add(snapshot);
                continue;
            }

            var failingElementIdList = snapshot.FailingElementIds.ToList();
            int splitIndex = failingElementIdList.Count / 2;

            var firstHalf = failingElementIdList
                .Take(splitIndex)
                .ToHashSet();

            var secondHalf = failingElementIdList
                .Skip(splitIndex)
                .ToHashSet();

            if (firstHalf.Count > 0)
            {
                bisectedSnapshots.Add(CloneWithFailingIds(snapshot, firstHalf));
            }

            if (secondHalf.Count > 0)
            {
                bisectedSnapshots.Add(CloneWithFailingIds(snapshot, secondHalf));
            }
        }

        failureSnapshots.Clear();
        failureSnapshots.AddRange(bisectedSnapshots);
    }

    /// <summary>
    /// Copies the source's values into a new snapshot with its own AdditionalElementIds set and
    /// PrepareTasks list, so later edits to those collections stay with one snapshot. The failing
    /// id set passed in is used as given.
    /// </summary>
    private static FailureSnapshot CloneWithFailingIds(
        FailureSnapshot source,
        HashSet<ElementId> failingElementIds)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (failingElementIds == null)
        {
            throw new ArgumentNullException(nameof(failingElementIds));
        }

        return new FailureSnapshot(
                   source.DefinitionId,
                   source.Level,
                   source.ShortDescription,
                   source.DescriptionText,
                   failingElementIds,
                   new HashSet<ElementId>(source.AdditionalElementIds),
                   source.HasResolutions,
                   source.ResolutionActionCaption)
               {
                   FailureActionId = source.FailureActionId,
                   ProcessingDecision = source.ProcessingDecision,
                   HandlingGroup = source.HandlingGroup,
                   IsSecondary = source.IsSecondary,
                   PrepareTasks = new List<PrepareTask>(source.PrepareTasks)
               };
    }
}
