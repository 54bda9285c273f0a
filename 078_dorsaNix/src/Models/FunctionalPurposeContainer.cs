/*
 * Groups the flats that share one functional purpose for a tree view and exposes a three-state
 * IsChecked derived from those flats. It subscribes to PropertyChanged on every flat added to
 * Flats and unsubscribes from removed ones, so a change to any flat's IsChecked re-raises the
 * group's IsChecked. Setting the group's value pushes it down to every flat.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI.Mvvm;
using System.Collections.ObjectModel;

namespace dorsaNix.Models
{
    internal class FunctionalPurposeContainer : ObservableObject
    {
        public FunctionalPurposeContainer(string functionalPurpose)
        {
            FunctionalPurpose = functionalPurpose;
            Flats = new ObservableCollection<Flat>();
            Flats.CollectionChanged += FlatsOnCollectionChanged;
        }

        public string FunctionalPurpose { get; }

        public ObservableCollection<Flat> Flats { get; }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An empty group reads false. If all flats are checked it reads true, if all are unchecked
        /// it reads false, and a mix gives null; for example, 2 of 3 checked returns null.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                if (Flats.Count == 0)
                    return false;
                if (Flats.All(f => f.IsChecked))
                    return true;
                if (Flats.All(f => !f.IsChecked))
                    return false;
                return null;
            }
            set
            {
                // A null from the view, the indeterminate state, is treated as unchecking every
                // flat.
                if (value == null)
                    value = false;
                foreach (var flat in Flats)
                {
                    // Detaching the handler around each assignment stops every flat from
                    // re-raising IsChecked; a single notification follows the loop.
                    flat.PropertyChanged -= FlatOnPropertyChanged;
                    flat.IsChecked = value.Value;
                    flat.PropertyChanged += FlatOnPropertyChanged;
                }

                OnPropertyChanged();
            }
        }

        private void FlatsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var flat in e.OldItems.OfType<Flat>())
                {
                    flat.PropertyChanged -= FlatOnPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var flat in e.NewItems.OfType<Flat>())
                {
                    // Removing the handler first guarantees one handler per flat, even if the same
                    // flat is added twice.
                    flat.PropertyChanged -= FlatOnPropertyChanged;
                    flat.PropertyChanged += FlatOnPropertyChanged;
                }
            }

            // Any add or remove can change the aggregate, so it is always re-announced.
            OnPropertyChanged(nameof(IsChecked));
        }

        private void FlatOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Flat.IsChecked))
                OnPropertyChanged(nameof(IsChecked));
        }
    }
}
