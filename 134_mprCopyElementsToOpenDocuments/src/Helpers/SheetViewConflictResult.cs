using mprCopyElementsToOpenDocuments.Enums;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Choice of action for a view that conflicts with an already placed copy.
    /// </summary>
    public sealed class SheetViewConflictOption
    {
        public SheetViewConflictOption(SheetViewDuplicateAction action, string text)
        {
            Action = action;
            Text = text;
        }

        public SheetViewDuplicateAction Action { get; }

        public string Text { get; }
    }

    /// <summary>
    /// User selection before switching to the target duplicate view.
    /// </summary>
    public sealed class SheetViewConflictResult
    {
        /// <summary>
        /// ApplyToAll tells the caller to keep this action for every remaining conflict in the run.
        /// </summary>
        public SheetViewConflictResult(SheetViewDuplicateAction action, bool applyToAll)
        {
            Action = action;
            ApplyToAll = applyToAll;
        }

        public SheetViewDuplicateAction Action { get; }

        public bool ApplyToAll { get; }
    }

    /// <summary>
    /// Remembers the action selected for the current duplicate view.
    /// </summary>
    public sealed class SheetViewConflictState
    {
        /// <summary>
        /// Starts as CreateCopy, so until a choice is stored a conflicting view is handled by
        /// making a copy.
        /// </summary>
        public SheetViewDuplicateAction Action { get; set; } = SheetViewDuplicateAction.CreateCopy;

        /// <summary>
        /// When true, the stored Action is reused for later conflicts instead of asking again.
        /// </summary>
        public bool ApplyToAll { get; set; }
    }
}
