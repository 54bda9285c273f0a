/*
 * Holds a named correspondence matrix whose entries live in an observable collection so bound
 * views track changes, and offers a command that duplicates one entry in place plus a deep copy of
 * the whole matrix.
 */
namespace dorsaNix.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Матрица соответствия
    /// </summary>
    public class RoomMatrix : SourceTableBase, ICloneable<RoomMatrix>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoomMatrix"/> class.
        /// </summary>
        public RoomMatrix()
        {
            Entries = new ObservableCollection<RoomMatrixEntry>();
        }

        /// <summary>
        /// Записи
        /// </summary>
        public ObservableCollection<RoomMatrixEntry> Entries { get; set; }

        /// <summary>
        /// Команда "Дублировать запись"
        /// </summary>
        public ICommand DuplicateEntryCommand => new RelayCommand<RoomMatrixEntry>(
            entry =>
            {
                SafeExecute.Execute(() =>
                    {
                        var index = Entries.IndexOf(entry);

                        // The last entry is copied to the end; any other is copied to its own
                        // index, which pushes the original down, so for A, B, C duplicating B
                        // gives A, B-copy, B, C and duplicating C gives A, B, C, C-copy.
                        if (index == Entries.Count - 1)
                            Entries.Add(entry.Clone());
                        else
                            Entries.Insert(index, entry.Clone());
                    });
            });

        public RoomMatrix Clone()
        {
            // Entries are cloned one by one, so edits to the copy's entries leave the original's
            // untouched; the entry checkbox flag is not carried over by the entry clone.
            return new RoomMatrix
            {
                Name = Name,
                IsCurrent = IsCurrent,
                Entries = new ObservableCollection<RoomMatrixEntry>(Entries.Select(e => e.Clone()))
            };
        }
    }
}
