using System.IO;

namespace mideDor.Services.Impl.Common.FileWatcher
{
    /// <summary> Класс, содержащий информацию о событии, которое было отложено </summary>
    public class DelayedEvent
    {
        /// <inheritdoc />
        public DelayedEvent(FileSystemEventArgs args)
        {
            Delayed = false;
            Args = args;
        }

        public FileSystemEventArgs Args { get; }

        public bool Delayed { get; set; }

        /// <summary> Метод определяет, сответствует ли дубликат </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>Return <c>true</c> if the specified object is duplicate; otherwise, <c>false</c>.</returns>
        public virtual bool IsDuplicate(object obj)
        {
            if (!(obj is DelayedEvent other))
                return false;
            var first = Args;
            var renamedEventArgs = Args as RenamedEventArgs;
            var second = other.Args;
            var other1 = other.Args as RenamedEventArgs;

            // Any mismatch (change type, a null argument, path or name, or the old path and name
            // of a rename) lands here. It is still a duplicate when this event is Created and the
            // other is Changed for the same path and name. The reverse order (Changed then
            // Created) is not a duplicate.
            if (first != null && second != null && first.ChangeType != second.ChangeType ||
                (first == null || second == null) ||
                (first.FullPath != second.FullPath || first.Name != second.Name) ||
                ((renamedEventArgs != null || other1 != null) &&
                 (renamedEventArgs == null || other1 == null || renamedEventArgs.OldFullPath != other1.OldFullPath ||
                  renamedEventArgs.OldName != other1.OldName)))
                return first != null && second != null && first.ChangeType == WatcherChangeTypes.Created &&
                       second.ChangeType == WatcherChangeTypes.Changed && first.FullPath == second.FullPath &&
                       first.Name == second.Name;

            // Both events match completely, including the old path and old name when either one is
            // a rename.
            return true;
        }
    }
}
