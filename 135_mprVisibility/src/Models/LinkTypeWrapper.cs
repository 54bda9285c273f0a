/*
 * Tree item for a Revit link type whose instance list empties while the type is hidden on the view
 * and refills when it becomes visible. A private set mirrors every add and remove made on the
 * public collection. The clears done on hiding detach that mirroring handler first, so the set
 * still holds the instances when they are restored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprVisibility.Models
{
    internal class LinkTypeWrapper : BaseVisElement
    {
        private readonly HashSet<LinkInstanceWrapper> _linkInstances;

        public LinkTypeWrapper(RevitLinkType revitLinkType)
            : base(revitLinkType, revitLinkType.Name)
        {
            // Starts expanded so the instances show without a click.
            IsExpanded = true;
            _linkInstances = new HashSet<LinkInstanceWrapper>();
            LinkInstances = new ObservableCollection<LinkInstanceWrapper>();
            LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;

            PropertyChanged += OnPropertyChanged;
        }

        public ObservableCollection<LinkInstanceWrapper> LinkInstances { get; }

        private void LinkInstancesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove update the set; Reset, Replace and Move actions are not
            // mirrored.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<LinkInstanceWrapper>())
                {
                    _linkInstances.Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<LinkInstanceWrapper>())
                {
                    _linkInstances.Remove(item);
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisibleOnCurrentView matters here. The collection handler is detached around
            // Clear and re-added afterwards, so those changes do not remove entries from the set.
            if (e.PropertyName == nameof(IsVisibleOnCurrentView))
            {
                if (IsVisibleOnCurrentView)
                {
                    LinkInstances.CollectionChanged -= LinkInstancesOnCollectionChanged;
                    LinkInstances.Clear();
                    foreach (var li in _linkInstances)
                    {
                        LinkInstances.Add(li);
                    }
                    LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;
                }
                else
                {
                    LinkInstances.CollectionChanged -= LinkInstancesOnCollectionChanged;
                    LinkInstances.Clear();
                    LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;
                }
            }
        }
    }
}
