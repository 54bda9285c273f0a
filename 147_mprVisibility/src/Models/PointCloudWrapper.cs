/*
 * Wraps a point cloud instance as a tree node with two group children, scans and regions, built
 * once from the element's names. As with link types, the children are hidden by swapping Content
 * for an empty list when the node is not visible on the current view, and restored from the stored
 * copy when it is. The command selects the instance and shows it in the active UI document.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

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
            Content = new List<PointCloudContentWrapper>();
            // Group one holds one scan wrapper per scan name and group two one region wrapper per
            // region name. Each child has this wrapper as its parent.
            _content = new List<PointCloudContentWrapper>(2)
            {
                new PointCloudContentWrapper(
                    Language.GetItem("t34"),
                    element.GetScans().Select(s => new PointCloudScanWrapper(s, this)).Select(i => (BaseVisItem)i).ToList()),
                new PointCloudContentWrapper(
                    Language.GetItem("t35"),
                    element.GetRegions().Select(s => new PointCloudRegionWrapper(s, this)).Select(i => (BaseVisItem)i).ToList())
            };
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Content is replaced with a new list rather than changed in place. The change only
        /// reaches the UI through the notification raised after each switch.
        /// </summary>
        public List<PointCloudContentWrapper> Content { get; private set; }

        /// <summary>
        /// A new RelayCommand is created on every read. It runs the select-and-show calls through
        /// SafeExecute.Execute.
        /// </summary>
        public ICommand ShowMeCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>(1) { Id });
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(Id);
            });
        });

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisibleOnCurrentView))
            {
                if (IsVisibleOnCurrentView)
                {
                    Content = new List<PointCloudContentWrapper>();
                    foreach (var item in _content)
                    {
                        Content.Add(item);
                    }
                }
                else
                {
                    // When hidden, whatever Content currently holds is copied into _content before
                    // Content is emptied, so the groups survive for the next show.
                    _content.Clear();
                    foreach (var item in Content)
                    {
                        _content.Add(item);
                    }

                    Content = new List<PointCloudContentWrapper>();
                }

                // Raised in both branches, because Content is reassigned in both.
                OnPropertyChanged(nameof(Content));
            }
        }
    }
}
