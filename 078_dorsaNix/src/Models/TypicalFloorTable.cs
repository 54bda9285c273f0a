/*
 * Keeps a named list of floor-to-typical-floor mappings and revalidates the whole list whenever
 * any entry's property changes. The collection handler subscribes added entries to PropertyChanged
 * and unsubscribes removed ones, so edits to list members drive validation. Adding or removing an
 * entry does not run Validate by itself. Validate writes each entry's ErrorMessage, and that write
 * raises PropertyChanged again, so validation re-enters until no message changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    public class TypicalFloorTable : SourceTableBase, ICloneable<TypicalFloorTable>
    {
        public TypicalFloorTable()
        {
            Entries = new ObservableCollection<TypicalFloorEntry>();
            // The handler is attached to the collection created here, so Clone adds its copies to
            // this collection rather than replacing it.
            Entries.CollectionChanged += EntriesOnCollectionChanged;
        }

        public ObservableCollection<TypicalFloorEntry> Entries { get; set; }

        /// <summary>
        /// Adds a copy of the entry: appended when the entry is last, otherwise inserted at its
        /// index, so the copy sits directly before the original. Example: for A, B, C, duplicating
        /// B gives A, B', B, C, and duplicating C gives A, B, C, C'. The copy keeps the same
        /// floors, and because adding does not validate, the new duplicate gets no error until an
        /// entry property changes.
        /// </summary>
        public ICommand DuplicateEntryCommand => new RelayCommand<TypicalFloorEntry>(entry => SafeExecute.Execute(() =>
        {
            int index = Entries.IndexOf(entry);
            if (index == Entries.Count - 1)
                Entries.Add(entry.Clone());
            else
                Entries.Insert(index, entry.Clone());
        }));

        /// <summary>
        /// Each entry is compared with every other entry, and the first failing check sets its
        /// message. The order is: empty floor, empty typical floor, its floor used as another
        /// entry's typical floor, its typical floor used as another entry's floor, and its floor
        /// repeated in another entry. Two entries sharing a typical floor are not flagged. Example:
        /// rows (2→1) and (1→1); row one's typical floor 1 is row two's floor, giving msg47, and
        /// row two's floor 1 is row one's typical floor, giving msg46.
        /// </summary>
        public void Validate()
        {
            foreach (TypicalFloorEntry entry in Entries)
            {
                List<string> existTypicalFloors = Entries
                    .Where(e => e != entry)
                    .Select(e => e.TypicalFloor)
                    .ToList();
                List<string> existFloors = Entries
                    .Where(e => e != entry)
                    .Select(e => e.Floor)
                    .ToList();
                if (string.IsNullOrEmpty(entry.Floor))
                {
                    entry.ErrorMessage = Language.GetItem("msg44");
                }
                else if (string.IsNullOrEmpty(entry.TypicalFloor))
                {
                    entry.ErrorMessage = Language.GetItem("msg45");
                }
                else if (existTypicalFloors.Contains(entry.Floor))
                {
                    entry.ErrorMessage = Language.GetItem("msg46");
                }
                else if (existFloors.Contains(entry.TypicalFloor))
                {
                    entry.ErrorMessage = Language.GetItem("msg47");
                }
                else if (existFloors.Contains(entry.Floor))
                {
                    entry.ErrorMessage = Language.GetItem("msg48");
                }
                else
                    entry.ErrorMessage = string.Empty;
            }
        }

        private void EntriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the Add and Remove actions change subscriptions.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TypicalFloorEntry entry in e.NewItems.OfType<TypicalFloorEntry>())
                {
                    entry.PropertyChanged += TypicalFloorEntryOnPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (TypicalFloorEntry entry in e.OldItems.OfType<TypicalFloorEntry>())
                {
                    entry.PropertyChanged -= TypicalFloorEntryOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on any entry reruns validation over the whole table, including the
        /// ErrorMessage and HasError changes raised by Validate itself. The nested runs end once
        /// every message already holds its value, because the ErrorMessage setter then returns
        /// without notifying.
        /// </summary>
        private void TypicalFloorEntryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Validate();
        }

        /// <inheritdoc />
        public TypicalFloorTable Clone()
        {
            // Copies the name and current flag, then adds a copy of each entry in order. The new
            // table's collection handler subscribes every copy, so the clone validates on its own.
            // IsChecked is not carried over.
            var table = new TypicalFloorTable
            {
                Name = Name,
                IsCurrent = IsCurrent
            };
            foreach (TypicalFloorEntry entry in Entries)
                table.Entries.Add(entry.Clone());
            return table;
        }
    }
}
