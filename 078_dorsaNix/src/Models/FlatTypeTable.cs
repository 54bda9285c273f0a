/*
 * Keeps an observable list of FlatTypeEntry rows for a source table, and can deep-copy itself or
 * duplicate a single row in place.
 */
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using System.Collections.ObjectModel;

namespace dorsaNix.Models
{
    public class FlatTypeTable : SourceTableBase, ICloneable<FlatTypeTable>
    {
        public FlatTypeTable()
        {
            Entries = new ObservableCollection<FlatTypeEntry>();
        }

        public ObservableCollection<FlatTypeEntry> Entries { get; set; }

        /// <summary>
        /// Each read builds a new command. When the entry is last, its clone is appended. Otherwise
        /// the clone is inserted at the entry's index, so it lands directly before the original.
        /// </summary>
        public ICommand DuplicateEntryCommand
        {
            get
            {
                return new RelayCommand<FlatTypeEntry>(
                    entry => { SafeExecute.Execute(() =>
                    {
                        var index = Entries.IndexOf(entry);
                        if (index == Entries.Count - 1)
                            Entries.Add(entry.Clone());
                        else
                            Entries.Insert(index, entry.Clone());
                    }); });
            }
        }

        /// <summary>
        /// Entries are cloned one by one, so edits to the copy never reach the original rows.
        /// </summary>
        public FlatTypeTable Clone()
        {
            return new FlatTypeTable
            {
                Name = Name,
                IsCurrent = IsCurrent,
                Entries = new ObservableCollection<FlatTypeEntry>(Entries.Select(e => e.Clone()))
            };
        }
    }
}
