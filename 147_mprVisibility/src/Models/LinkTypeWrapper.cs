/*
 * Tree node for a Revit link type whose children are its link instances. LinkInstances holds the
 * visible list and a private set keeps every instance added. While the type is hidden on the
 * current view, the visible list is emptied. When it becomes visible again, the list is rebuilt
 * from the set, so instances come back without being re-added from outside.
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
        /// <summary>
        /// Shadow copy of the instances. It survives the visible list being cleared.
        /// </summary>
        private readonly HashSet<LinkInstanceWrapper> _linkInstances;

        public LinkTypeWrapper(RevitLinkType revitLinkType)
            : base(revitLinkType, revitLinkType.Name)
        {
            IsExpanded = true;
            _linkInstances = new HashSet<LinkInstanceWrapper>();
            LinkInstances = new ObservableCollection<LinkInstanceWrapper>();
            // Adds and removes made by outside code on LinkInstances are mirrored into
            // _linkInstances through this handler.
            LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;
            // Subscribes to its own change notifications to react to IsVisibleOnCurrentView.
            PropertyChanged += OnPropertyChanged;
        }

        public ObservableCollection<LinkInstanceWrapper> LinkInstances { get; }

        /// <summary>
        /// Only Add and Remove are mirrored. A Clear raises Reset, which is ignored, so clearing
        /// the list leaves the set intact.
        /// </summary>
        private void LinkInstancesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems.OfType<LinkInstanceWrapper>())
                    {
                        _linkInstances.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.OfType<LinkInstanceWrapper>())
                    {
                        _linkInstances.Remove(item);
                    }
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisibleOnCurrentView))
            {
                if (IsVisibleOnCurrentView)
                {
                    // The handler is detached while the list is rebuilt so the refill is not
                    // mirrored back into the set it is read from. The handler is then reattached.
                    LinkInstances.CollectionChanged -= LinkInstancesOnCollectionChanged;
                    LinkInstances.Clear();
                    foreach (var item in _linkInstances)
                    {
                        LinkInstances.Add(item);
                    }

                    LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;
                }
                else
                {
                    LinkInstances.CollectionChanged -= LinkInstancesOnCollectionChanged;
                    // Hiding empties only the visible list. The set keeps every instance for the
                    // next time the type becomes visible.
                    LinkInstances.Clear();
                    LinkInstances.CollectionChanged += LinkInstancesOnCollectionChanged;
                }
            }
        }
    }
}
