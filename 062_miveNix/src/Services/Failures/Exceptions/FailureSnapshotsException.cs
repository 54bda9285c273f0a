/*
 * Carries the failure snapshots collected while an element action ran, under a fixed message. The
 * base constructor call evaluates BuildMessage first, so a null collection throws
 * ArgumentNullException there, before the constructor body runs. Otherwise the snapshots are
 * copied into a new list.
 */
using miveNix.Services.Failures.Models;

namespace miveNix.Services.Failures.Exceptions;

internal sealed class FailureSnapshotsException : Exception
{
    public FailureSnapshotsException(IReadOnlyCollection<FailureSnapshot> failureSnapshots)
        : base(BuildMessage(failureSnapshots))
    {
        var snapshots = failureSnapshots == null
                            ? null
                            : failureSnapshots.ToList();

        if (snapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        FailureSnapshots = snapshots;
    }

    public IReadOnlyCollection<FailureSnapshot> FailureSnapshots { get; }

    private static string BuildMessage(IReadOnlyCollection<FailureSnapshot> failureSnapshots)
    {
        if (failureSnapshots == null)
        {
            throw new ArgumentNullException(nameof(failureSnapshots));
        }

        return "One or more failure snapshots were collected during action execution.";
    }
}
