/*
 * Bindable named group of notes: a section owns one observable collection of Note items and
 * reports name and visibility changes to the view through PropertyChanged, raised only on an
 * actual change.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    /// <summary>Section</summary>
    public class Section : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        private bool _isVisible = true;

        /// <summary>Initializes a new instance of the <see cref="Section" /> class.</summary>
        /// <param name="name">Section name</param>
        public Section(string name)
        {
            Name = name;
            // Created once here and exposed without a setter, so the same collection instance
            // stays bound for the section's lifetime and callers add or remove items in place.
            Notes = new ObservableCollection<Note>();
        }

        /// <summary>Section name</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;

                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Notes collection</summary>
        public ObservableCollection<Note> Notes { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
