/*
 * Lists the user worksets of the active Revit document and hides or shows them on the target view,
 * or on a set of chosen views. FillWorksets rebuilds the Worksets collection from a workset
 * collector, reads each workset's visibility from the read view and carries over per-wrapper state
 * by workset id, while _lastWorksetIds remembers which ids were listed. Document, view and
 * worksharing events call back in: a new document or a changed set of workset ids leads to a full
 * refill, and a view switch only rereads visibility. Each hide or show command runs in one
 * transaction through SetWorksetVisibility, which stores a workset's prior visibility per view so
 * a later show can restore it.
 */
namespace mprVisibility.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows.Helpers;
    using ModPlusStyle.Controls;
    using mprVisibility.Enums;
    using mprVisibility.Models;
    using mprVisibility.UI;
    using mprVisibility.Utils;

    internal class WorksetsPartContext : BasePartContext
    {
        /// <summary>
        /// Created on the first read of Control; ChangeTheme leaves it alone until then.
        /// </summary>
        private WorksetsControl _control;
        private string _searchValue;
        /// <summary>
        /// Ids of the worksets listed by the last FillWorksets; OnDocumentModified compares the
        /// current ids against this set to spot added or deleted worksets.
        /// </summary>
        private HashSet<WorksetId> _lastWorksetIds = new HashSet<WorksetId>();

        public WorksetsPartContext()
        {
            Worksets = new ObservableCollection<WorksetWrapper>();

            // Turning on worksharing changes IsWorksharedDocument, so the list is rebuilt then
            // rather than waiting for another event.
            RenbeRia.ModPlus.UiApplication.Application.DocumentWorksharingEnabled += ApplicationOnDocumentWorksharingEnabled;
        }

        /// <inheritdoc />
        public override string Name => "WorksetsPartContext";

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("t5");

        /// <inheritdoc />
        public override UserControl Control => _control ?? (_control = new WorksetsControl());

        /// <summary>
        /// Worksets collection
        /// </summary>
        public ObservableCollection<WorksetWrapper> Worksets { get; }

        /// <summary>
        /// Read from the active document on every access, so the value changes with the active
        /// document without being stored.
        /// </summary>
        public bool IsWorksharedDocument => RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.IsWorkshared;

        /// <summary>
        /// Required visibility message about template view
        /// for <see cref="ViewWithTemplateBehavior.EnableTemporaryMode"/> or <see cref="ViewWithTemplateBehavior.ChangeTemplate"/>
        /// </summary>
        public bool IsVisibleMessageAboutTemplate =>
            IsWorksharedDocument
            && ViewUtils.IsControlledByViewTemplate(ViewGraphicsOverrideType.Worksets, out _);

        public string MessageAboutTemplate
        {
            get
            {
                // Picks the message text for the configured template behavior; any value outside
                // the three handled cases throws.
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.EnableTemporaryMode)
                    return Language.GetItem("t30-2");
                if(MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.ChangeTemplate)
                    return Language.GetItem("t30");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return Language.GetItem("t27-3");
                throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEnabledViewChange
        {
            get
            {
                // Changes are blocked only when the target view is controlled by a template for
                // worksets and the behavior is DisableModification; the other two behaviors keep
                // editing enabled.
                if (IsVisibleMessageAboutTemplate && MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Search text value
        /// </summary>
        public string SearchValue
        {
            get => _searchValue;
            set
            {
                // An unchanged value neither raises a notification nor reruns the filter.
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
                Search();
            }
        }

        /// <summary>
        /// Hide worksets
        /// </summary>
        public ICommand HideCommand => new RelayCommand<MultiBindingValues>(
            data => SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(() =>
            {
                // The selected items are reduced to distinct workset wrappers, and all of them are
                // hidden in a single transaction on the view given by GetTargetViewForWrite.
                Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                using (Transaction t = new Transaction(doc, Language.GetItem("t21")))
                {
                    t.Start();
                    View view = ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.Worksets);
                    foreach (WorksetWrapper wsw in Utils.GetAll(data).OfType<WorksetWrapper>().Distinct())
                    {
                        SetWorksetVisibility(view, wsw, false);
                    }

                    t.Commit();
                }
            })));

        /// <summary>
        /// Show worksets
        /// </summary>
        public ICommand ShowCommand => new RelayCommand<MultiBindingValues>(
            data => SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(() =>
            {
                // Mirror of HideCommand: distinct wrappers are shown in one transaction, each
                // restoring its cached visibility where one exists.
                Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                using (Transaction t = new Transaction(doc, Language.GetItem("t21")))
                {
                    t.Start();
                    View view = ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.Worksets);
                    foreach (WorksetWrapper wsw in Utils.GetAll(data).OfType<WorksetWrapper>().Distinct())
                    {
                        SetWorksetVisibility(view, wsw, true);
                    }

                    t.Commit();
                }
            })));

        /// <summary>
        /// Hide worksets on views from <see cref="ViewsControl"/>
        /// </summary>
        public ICommand HideOnViewsCommand => new RelayCommand<IList<object>>(
            objects =>
                RenbeRia.RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() => ShowHideMultiple(objects, false))));

        /// <summary>
        /// Show worksets on views from <see cref="ViewsControl"/>
        /// </summary>
        public ICommand ShowOnViewsCommand => new RelayCommand<IList<object>>(
            objects =>
                RenbeRia.RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() => ShowHideMultiple(objects, true))));

        /// <inheritdoc />
        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
            // A new document needs a full refill because its worksets differ; on a view switch in
            // the same document the existing wrappers are kept and only their visibility on the
            // new view is reread.
            if (docChanged)
            {
                OnPropertyChanged(nameof(IsWorksharedDocument));
                FillWorksets(null);
            }
            else
            {
                CheckVisibility(null);
            }

            // The new view may or may not be template controlled, so all three template-related
            // properties are raised.
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        /// <inheritdoc />
        public override void OnDocumentModified(DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
            // Non-workshared documents have no worksets to track.
            if (!IsWorksharedDocument)
                return;

            Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            // A refill is needed when the caller reports an empty element or when a
            // WorksetDefaultVisibilitySettings element was modified; the loop stops at the first
            // such element.
            var changed = hasEmptyElement;
            IList<Workset> allWorksets = null;
            if (!changed)
            {
                foreach (ElementId id in e.GetModifiedElementIds())
                {
                    Element element = doc.GetElement(id);
                    if (element is WorksetDefaultVisibilitySettings)
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (!changed)
            {
                // When nothing above forced a refill, the workset ids are compared as sets:
                // adding, deleting or swapping a workset changes the set, while renaming keeps it
                // equal and skips the refill.
                allWorksets = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets();
                HashSet<WorksetId> ids = allWorksets.Select(w => w.Id).ToHashSet();
                if (!ids.SetEquals(_lastWorksetIds))
                {
                    changed = true;
                }
            }

            // allWorksets stays null when the change was found before the collector ran, so
            // FillWorksets collects the worksets itself; otherwise the list already collected is
            // reused.
            if (changed)
                FillWorksets(allWorksets);

            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnPartContextSelected()
        {
            FillWorksets(null);
        }

        public override void Refresh()
        {
            FillWorksets(null);
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void ChangeTheme()
        {
            if (_control != null)
                WindowHelpers.ChangeStyleForResourceDictionary(_control.Resources);
        }

        /// <summary>
        /// Refills first, then raises IsWorksharedDocument.
        /// </summary>
        private void ApplicationOnDocumentWorksharingEnabled(object sender, DocumentWorksharingEnabledEventArgs e)
        {
            FillWorksets(null);
            OnPropertyChanged(nameof(IsWorksharedDocument));
        }

        /// <summary>
        /// Fill worksets
        /// </summary>
        private void FillWorksets(IList<Workset> worksets) => SafeExecute.Execute(() =>
        {
            // Elapsed time is written to the main log at the end.
            Stopwatch sw = Stopwatch.StartNew();

            // Кешируем состояние
            var cache = Worksets.ToDictionary(w => w.Id, w => new StateCacheItem(w));

            // The cache is taken before clearing, so state of the old wrappers survives the
            // rebuild.
            Worksets.Clear();

            var activeUiDocument = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            // With no active document the list stays empty and _lastWorksetIds keeps its old
            // contents, since the reset below is not reached.
            if (activeUiDocument is null)
                return;
            var doc = activeUiDocument.Document;
            if (doc is null)
                return;
            // Reset before the worksharing check, so a non-workshared document ends with an empty
            // id set as well as an empty list.
            _lastWorksetIds = new HashSet<WorksetId>();
            if (!IsWorksharedDocument)
                return;
            if(worksets is null)
            {
                worksets = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets();
            }

            View view = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.Worksets);
            // Worksets are listed sorted by name with OrdinalStringComparer, each with its
            // visibility on the read view.
            foreach (Workset workset in worksets.OrderBy(workset => workset.Name, new OrdinalStringComparer()))
            {
                Worksets.Add(new WorksetWrapper(workset)
                {
                    VisibilityOnCurrentView = view.GetWorksetVisibility(workset.Id)
                });
                _lastWorksetIds.Add(workset.Id);
            }

            // Восстанавливаем состояние
            foreach (WorksetWrapper worksetWrapper in Worksets)
            {
                // Only wrappers whose workset id was listed before get their old state back; new
                // worksets keep their fresh state.
                if (cache.TryGetValue(worksetWrapper.Id, out var state))
                    worksetWrapper.RestoreState(state);
            }

            // New wrappers are created after the last search ran, so a nonempty filter is applied
            // again to cover them.
            if (!string.IsNullOrEmpty(SearchValue))
                Search();
            MainControl.AddToLog($"Fill: {sw.Elapsed}");
        });

        /// <summary>
        /// Show or hide worksets
        /// </summary>
        private void SetWorksetVisibility(View view, WorksetWrapper workset, bool isVisible)
        {
            // A hide is skipped when the workset is already hidden on the current view, and a show
            // when it is already visible; the check reads the state on the target view.
            var targetVisibility = view.GetWorksetVisibility(workset.Id);
            // Both checks read the state on the view passed in, which in ShowHideMultiple is each
            // chosen view rather than the active one. A workset set to UseGlobalSetting passes
            // both checks, so it can be hidden or set again.
            if (targetVisibility == WorksetVisibility.Visible & isVisible)
                return;
            if (targetVisibility == WorksetVisibility.Hidden & !isVisible)
                return;
            var currentView = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id;
            if (isVisible)
            {
                WorksetVisibility visibility = WorksetVisibility.Visible;
                // A show restores the visibility cached for this view by an earlier hide through
                // this code; without a cached value the workset becomes plainly Visible. The
                // cached entry is left in place after restoring.
                if (workset.VisibilityCache.TryGetValue(view.Id, out var oldVisibility))
                    visibility = oldVisibility;
                view.SetWorksetVisibility(workset.Id, visibility);
                // Обновляем видимость только для текущего вида
                if(view.Id == currentView)
                    workset.VisibilityOnCurrentView = visibility;
            }
            else
            {
                // The current value is cached per view before hiding; after the early returns it
                // is never Hidden, so a later show restores for example UseGlobalSetting instead
                // of forcing Visible.
                workset.VisibilityCache[view.Id] = view.GetWorksetVisibility(workset.Id);
                view.SetWorksetVisibility(workset.Id, WorksetVisibility.Hidden);
                // Only the active graphical view drives VisibilityOnCurrentView, so changes on
                // other views in a multi-view run do not alter what the list displays.
                if (view.Id == currentView)
                    workset.VisibilityOnCurrentView = WorksetVisibility.Hidden;
            }
        }

        /// <summary>
        /// Check visibility of worksets
        /// </summary>
        private void CheckVisibility(View view)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // A null view means the read view for worksets; the wrappers are updated in place and
            // not recreated.
            if (view == null)
                view = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.Worksets);
            foreach (WorksetWrapper worksetWrapper in Worksets)
            {
                worksetWrapper.VisibilityOnCurrentView = view.GetWorksetVisibility(worksetWrapper.Id);
            }

            MainControl.AddToLog($"Check visibility: {sw.Elapsed}");
        }

        /// <summary>
        /// Search 
        /// </summary>
        private void Search()
        {
            // Очищаем все фильтры
            if (string.IsNullOrEmpty(SearchValue))
            {
                // An empty search makes every wrapper visible again.
                foreach (WorksetWrapper worksetWrapper in Worksets)
                {
                    worksetWrapper.IsVisible = true;
                }
            }
            else
            {
                foreach (WorksetWrapper worksetWrapper in Worksets)
                {
                    // Case-insensitive substring match: a search of "arch" keeps "01_Architecture"
                    // and hides "Structure".
                    worksetWrapper.IsVisible = worksetWrapper.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        }

        /// <summary>
        /// Show or hide to multiple views from <see cref="ViewsControl"/>
        /// </summary>
        private void ShowHideMultiple(IList<object> objects, bool show)
        {
            // Returns before any transaction starts when no views are chosen or no workset
            // wrappers were passed, so no empty transaction is committed.
            var ids = ViewUtils.GetViewsForMultipleVisibilityChange();
            if(ids is null || ids.Count == 0)
                return;
            Document doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            List<WorksetWrapper> worksets = objects.OfType<WorksetWrapper>().ToList();
            if (worksets.Count == 0)
                return;
            // All chosen views are changed inside one transaction, named by whether worksets are
            // shown or hidden.
            using (Transaction t = new Transaction(doc, Language.GetItem(show ? "t17" : "t16")))
            {
                t.Start();
                foreach (ElementId viewId in ids)
                {
                    // Each id is cast to View, and the view to write to for worksets is resolved
                    // per view before the same wrappers are applied to it.
                    View view = ViewUtils.GetTargetViewForWrite((View)doc.GetElement(viewId), ViewGraphicsOverrideType.Worksets);
                    foreach (WorksetWrapper worksetWrapper in worksets)
                    {
                        SetWorksetVisibility(view, worksetWrapper, show);
                    }
                }

                t.Commit();
            }
        }
    }
}
