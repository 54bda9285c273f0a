/*
 * Tree item for a point cloud instance with two child groups, its scans and its regions, built
 * once in the constructor. The groups live in a private list and are exposed through Content only
 * while the cloud is visible on the view. Each visibility change swaps Content for a fresh list
 * and raises a change notice for it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using RenbeRia;

namespace mprVisibility.Models
{
    internal class PointCloudWrapper : BaseVisElement
    {
        private readonly List<PointCloudContentWrapper> _content;

        public PointCloudWrapper(PointCloudInstance element)
            : base(element, element.Name)
        {
            IsExpanded = true;
            _content = new List<PointCloudContentWrapper>();
            // Content starts empty and is filled only when IsVisibleOnCurrentView is later set to
            // true.
            Content = new List<PointCloudContentWrapper>();
            // Each child gets this cloud as its parent; the names come from the instance's scan
            // and region lists, and each list is cast to BaseVisItem.
            _content = new List<PointCloudContentWrapper>
            {
                new PointCloudContentWrapper(
                    Language.GetItem("t34"),
                    element.GetScans().Select(s => new PointCloudScanWrapper(s, this))
                        .Select(i => (BaseVisItem)i).ToList()),
                new PointCloudContentWrapper(Language.GetItem("t35"),
                    element.GetRegions().Select(s => new PointCloudRegionWrapper(s, this))
                        .Select(i => (BaseVisItem)i).ToList())
            };
            PropertyChanged += OnPropertyChanged;
        }

        public List<PointCloudContentWrapper> Content { get; private set; }

        public System.Windows.Input.ICommand ShowMeCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var selection = ModPlus.UiApplication.ActiveUIDocument.Selection;
            selection.SetElementIds(new List<ElementId> { Id });
            ModPlus.UiApplication.ActiveUIDocument.ShowElements(Id);
        }));

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisibleOnCurrentView))
            {
                if (IsVisibleOnCurrentView)
                {
                    // A new list object is assigned rather than the old one being refilled, so a
                    // binding sees a different reference when the notice below is raised.
                    Content = new List<PointCloudContentWrapper>();
                    foreach (var entry in _content)
                    {
                        Content.Add(entry);
                    }
                }
                else
                {
                    _content.Clear();
                    foreach (var entry in Content)
                    {
                        // Copies the visible groups back into the private list so they can be
                        // shown again later.
                        _content.Add(entry);
                    }

                    Content = new List<PointCloudContentWrapper>();
                }

                OnPropertyChanged(nameof(Content));
            }
        }
    }
}
