/*
 * Shows every point cloud instance in the active document with its visibility on the current view,
 * including per-scan and per-region visibility taken from the view's point cloud overrides, and
 * writes user changes back to Revit. View changes, document changes, part selection and refresh
 * either rebuild the list with FillPointClouds or only re-read the flags with CheckVisibility.
 * When the list is rebuilt, the UI state of each item is carried over through a cache keyed by
 * element id. The commands queue their work through RevitEvent.Run inside SafeExecute, and each
 * does all its edits in one transaction. The template-related properties read the shared
 * ViewWithTemplateBehavior setting from MainContext.
 */
namespace mprVisibility.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.DB.PointClouds;
    using Enums;
    using static RenbeRia.ModPlus;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows.Helpers;
    using mprVisibility.Models;
    using mprVisibility.UI;
    using mprVisibility.Utils;
    using ModPlusStyle.Controls;

    internal class PointCloudsPartContext : BasePartContext
    {
        /// <summary>
        /// The control is created on the first read of Control and then reused, so ChangeTheme
        /// restyles it only if it already exists.
        /// </summary>
        private PointCloudsControl _control;

        public PointCloudsPartContext()
        {
            PointClouds = new ObservableCollection<PointCloudWrapper>();

            // Add, RemoveAt and Clear all fire CollectionChanged, so bindings to HasPointClouds
            // update without a separate notification.
            PointClouds.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasPointClouds));
        }

        public override string Name => "PointCloudsPartContext";
        public override string DisplayName => Language.GetItem("t4");

        public override UserControl Control => _control ?? (_control = new PointCloudsControl());

        public ObservableCollection<PointCloudWrapper> PointClouds { get; }

        public bool HasPointClouds => PointClouds.Count > 0;

        /// <summary>
        /// True only when the list is not empty and ViewUtils reports that a view template controls
        /// point cloud overrides; the out value is discarded.
        /// </summary>
        public bool IsVisibleMessageAboutTemplate =>
            HasPointClouds && ViewUtils.IsControlledByViewTemplate(ViewGraphicsOverrideType.PointClouds, out _);

        public string MessageAboutTemplate
        {
            get
            {
                // Each of the three settings maps to one localization key; any other enum value
                // throws ArgumentOutOfRangeException.
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.EnableTemporaryMode)
                    return Language.GetItem("t29-2");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.ChangeTemplate)
                    return Language.GetItem("t29");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.DisableModification)
                    return Language.GetItem("t27-3");
                throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEnabledViewChange
        {
            get
            {
                // Editing is blocked only in one case: the template message is visible and the
                // setting is DisableModification. A templated view with ChangeTemplate, for
                // example, still returns true.
                if (IsVisibleMessageAboutTemplate &&
                    MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.DisableModification)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Each read of this property builds a new command. Only items whose IsVisible is true are
        /// taken from the multibinding values, and the hash sets keep any duplicate from being
        /// written twice.
        /// </summary>
        public ICommand TreeItemCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(objects =>
        {
            RevitEvent.Run(() => SafeExecute.Execute(() =>
            {
                using (var t = new Transaction(UiApplication.ActiveUIDocument.Document, Language.GetItem("t22")))
                {
                    t.Start();
                    var pcs = new HashSet<PointCloudWrapper>();
                    var scans = new HashSet<PointCloudScanWrapper>();
                    var regions = new HashSet<PointCloudRegionWrapper>();
                    foreach (var obj in objects.GetAll().Where(i => i.IsVisible))
                    {
                        if (obj is PointCloudWrapper pc)
                            pcs.Add(pc);
                        else if (obj is PointCloudRegionWrapper region)
                            regions.Add(region);
                        else if (obj is PointCloudScanWrapper scan)
                            scans.Add(scan);
                    }

                    var doc = UiApplication.ActiveUIDocument.Document;
                    // The wrapper's current IsVisibleOnCurrentView flag is what gets applied here:
                    // a true flag unhides the element on the target view, and a false flag hides
                    // it.
                    var v = ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.PointClouds);
                    foreach (var pc in pcs)
                    {
                        if (pc.IsVisibleOnCurrentView)
                            v.UnhideElements(new List<ElementId>(1) { pc.Id });
                        else
                            v.HideElements(new List<ElementId>(1) { pc.Id });
                    }

                    // The overrides object is fetched once, after elements are hidden or unhidden.
                    // Each region and scan then does a read-modify-write, so only Visible changes
                    // and the other override fields are kept.
                    var pointCloudOverrides = v.GetPointCloudOverrides();

                    foreach (var region in regions)
                    {
                        var regionSettings =
                            pointCloudOverrides.GetPointCloudRegionOverrideSettings(
                                region.ParentPointCloud.Id, region.Name, doc);
                        regionSettings.Visible = region.IsVisibleOnCurrentView;
                        pointCloudOverrides.SetPointCloudRegionOverrideSettings(
                            region.ParentPointCloud.Id, regionSettings, region.Name, doc);
                    }

                    foreach (var scan in scans)
                    {
                        var scanSettings =
                            pointCloudOverrides.GetPointCloudScanOverrideSettings(
                                scan.ParentPointCloud.Id, scan.Name, doc);
                        scanSettings.Visible = scan.IsVisibleOnCurrentView;
                        pointCloudOverrides.SetPointCloudScanOverrideSettings(
                            scan.ParentPointCloud.Id, scanSettings, scan.Name, doc);
                    }

                    // Committing once turns every element, region and scan change into a single
                    // undoable transaction named by a localization key.
                    t.Commit();
                }
            }));
        });

        /// <summary>
        /// Hide and Show both call ShowHideMultiple and differ only in the fixed flag they pass.
        /// </summary>
        public ICommand HideOnViewsCommand => new RelayCommand<IList<object>>(objects =>
        {
            RevitEvent.Run(() => SafeExecute.Execute(() => ShowHideMultiple(objects, false)));
        });

        public ICommand ShowOnViewsCommand => new RelayCommand<IList<object>>(objects =>
        {
            RevitEvent.Run(() => SafeExecute.Execute(() => ShowHideMultiple(objects, true)));
        });

        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
            // A new document invalidates every stored element id, so the list is rebuilt. A view
            // change in the same document only needs the flags re-read.
            if (docChanged)
                FillPointClouds();
            else
                CheckVisibility();

            // The template state depends on the current view, so all three bound properties are
            // raised after every view change.
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnDocumentModified(DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
            // The first filter catches view changes and the second catches newly placed point
            // clouds.
            var filter = new ElementCategoryFilter(BuiltInCategory.OST_Views);
            var filter2 = new ElementCategoryFilter(BuiltInCategory.OST_PointClouds);

            // The branches are tried in order: a modified view re-reads the flags; otherwise an
            // empty element or an added point cloud rebuilds the list; otherwise only deleted ids
            // are dropped. For example, deleting one point cloud removes its wrapper without
            // querying the document again.
            if (e.GetModifiedElementIds(filter).Any())
                CheckVisibility();
            else if (hasEmptyElement ||
                     e.GetAddedElementIds(filter2).Any())
                FillPointClouds();
            else
            {
                // remove from list deleted
                foreach (var id in e.GetDeletedElementIds())
                {
                    // Walking backwards means RemoveAt never shifts an index that has not been
                    // visited yet.
                    for (var i = PointClouds.Count - 1; i >= 0; i--)
                    {
                        var plan = PointClouds[i];
                        if (plan.Id == id)
                        {
                            PointClouds.RemoveAt(i);
                        }
                    }
                }
            }

            // Any document edit can change template control, so these notifications are raised in
            // every branch.
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnPartContextSelected()
        {
            FillPointClouds();
        }

        public override void Refresh()
        {
            FillPointClouds();

            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void ChangeTheme()
        {
            _control?.Resources.ChangeStyleForResourceDictionary();
        }

        /// <summary>
        /// The snapshot is taken before Clear because Clear discards the old wrappers. If there is
        /// no active UI document or document, the method returns and leaves the list empty.
        /// </summary>
        private void FillPointClouds() => SafeExecute.Execute(() =>
        {
            var timer = Stopwatch.StartNew();
            var cache = PointClouds.ToDictionary(t => t.Id, t => new StateCacheItem(t));
            PointClouds.Clear();

            var uiDocument = UiApplication.ActiveUIDocument;
            if (uiDocument == null)
                return;
            var document = uiDocument.Document;
            if (document == null)
                return;
            // The view is fetched for reading, and its overrides supply the scan and region flags
            // for every instance.
            var view = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.PointClouds);

            var pointCloudOverrides = view.GetPointCloudOverrides();

            // Instances are sorted by Name with OrdinalStringComparer, which sets their order in
            // the tree.
            foreach (var pointCloud in new FilteredElementCollector(document).WhereElementIsNotElementType().OfClass(typeof(PointCloudInstance)).OfType<PointCloudInstance>().OrderBy(e => e.Name, new OrdinalStringComparer()))
            {
                // A point cloud counts as visible when it is not hidden in the view. Each scan and
                // region takes its flag from the Visible field of its override settings, looked up
                // by parent id and name.
                var item = new PointCloudWrapper(pointCloud)
                { IsVisibleOnCurrentView = !pointCloud.IsHidden(view) };
                foreach (var contentWrapper in item.Content)
                {
                    foreach (var scanWrapper in contentWrapper.Items.OfType<PointCloudScanWrapper>())
                    {
                        scanWrapper.IsVisibleOnCurrentView = pointCloudOverrides
                            .GetPointCloudScanOverrideSettings(pointCloud.Id, scanWrapper.Name, document).Visible;
                    }

                    foreach (var regionWrapper in contentWrapper.Items.OfType<PointCloudRegionWrapper>())
                    {
                        regionWrapper.IsVisibleOnCurrentView = pointCloudOverrides
                            .GetPointCloudRegionOverrideSettings(pointCloud.Id, regionWrapper.Name, document).Visible;
                    }
                }

                PointClouds.Add(item);
            }

            // Saved state is restored only after the whole list is built, and only for ids that
            // appear in both lists. New instances keep their defaults, and instances that no
            // longer exist are dropped.
            foreach (var wrapper in PointClouds)
            {
                if (cache.TryGetValue(wrapper.Id, out var cachedValue))
                    wrapper.RestoreState(cachedValue);
            }

            // The elapsed time goes to the log for timing.
            MainControl.AddToLog($"Fill: {timer.Elapsed}", false);
        });

        /// <summary>
        /// This pass only rewrites flags on the existing wrappers and never adds or removes items.
        /// If GetElement returns null, the element flag keeps its old value, but the scan and
        /// region flags are still read by wrapper.Id.
        /// </summary>
        private void CheckVisibility() => SafeExecute.Execute(() =>
        {
            var timer = Stopwatch.StartNew();
            var doc = UiApplication.ActiveUIDocument.Document;
            var view = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.PointClouds);

            var pointCloudOverrides = view.GetPointCloudOverrides();

            foreach (var wrapper in PointClouds)
            {
                var element = doc.GetElement(wrapper.Id);
                if (element != null)
                    wrapper.IsVisibleOnCurrentView = !element.IsHidden(view);

                foreach (var contentWrapper in wrapper.Content)
                {
                    foreach (var scanWrapper in contentWrapper.Items.OfType<PointCloudScanWrapper>())
                    {
                        scanWrapper.IsVisibleOnCurrentView = pointCloudOverrides
                            .GetPointCloudScanOverrideSettings(wrapper.Id, scanWrapper.Name, doc).Visible;
                    }

                    foreach (var regionWrapper in contentWrapper.Items.OfType<PointCloudRegionWrapper>())
                    {
                        regionWrapper.IsVisibleOnCurrentView = pointCloudOverrides
                            .GetPointCloudRegionOverrideSettings(wrapper.Id, regionWrapper.Name, doc).Visible;
                    }
                }
            }

            MainControl.AddToLog($"Check visibility: {timer.Elapsed}", false);
        });

        private void ShowHideMultiple(IList<object> objects, bool show)
        {
            // If the user chose no views, the method returns before any transaction starts.
            var viewIds = ViewUtils.GetViewsForMultipleVisibilityChange();
            if (viewIds == null || viewIds.Count == 0)
                return;
            var doc = UiApplication.ActiveUIDocument.Document;
            using (var t = new Transaction(doc, Language.GetItem(show ? "t15" : "t14")))
            {
                t.Start();
                var pcs = new HashSet<PointCloudWrapper>();
                var scans = new HashSet<PointCloudScanWrapper>();
                var regions = new HashSet<PointCloudRegionWrapper>();
                // OfType skips anything that is not a BaseVisItem. Unlike the check-state command,
                // items are not filtered by IsVisible here.
                foreach (var obj in objects.OfType<BaseVisItem>())
                {
                    if (obj is PointCloudWrapper pc)
                        pcs.Add(pc);
                    else if (obj is PointCloudRegionWrapper region)
                        regions.Add(region);
                    else if (obj is PointCloudScanWrapper scan)
                        scans.Add(scan);
                }

                foreach (var viewId in viewIds)
                {
                    // Each view gets its own write target and its own overrides object, so one
                    // call applies the same show or hide value to every chosen view.
                    var view = ViewUtils.GetTargetViewForWrite((View)doc.GetElement(viewId), ViewGraphicsOverrideType.PointClouds);

                    foreach (var element in pcs)
                    {
                        if (show)
                            view.UnhideElements(new List<ElementId>(1) { element.Id });
                        else
                            view.HideElements(new List<ElementId>(1) { element.Id });
                    }

                    var pointCloudOverrides = view.GetPointCloudOverrides();

                    foreach (var region in regions)
                    {
                        var regionSettings =
                            pointCloudOverrides.GetPointCloudRegionOverrideSettings(
                                region.ParentPointCloud.Id, region.Name, doc);
                        regionSettings.Visible = show;
                        pointCloudOverrides.SetPointCloudRegionOverrideSettings(
                            region.ParentPointCloud.Id, regionSettings, region.Name, doc);
                    }

                    foreach (var scan in scans)
                    {
                        var scanSettings =
                            pointCloudOverrides.GetPointCloudScanOverrideSettings(
                                scan.ParentPointCloud.Id, scan.Name, doc);
                        scanSettings.Visible = show;
                        pointCloudOverrides.SetPointCloudScanOverrideSettings(
                            scan.ParentPointCloud.Id, scanSettings, scan.Name, doc);
                    }
                }

                // One commit covers every chosen view, so the change can be undone as a single
                // step.
                t.Commit();
            }
        }
    }
}
