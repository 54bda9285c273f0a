/*
 * Presents the Revit link types of the active document, each with its placed instances, as a tree
 * whose checkboxes hide or unhide them on a target view, and lets selected items be hidden or
 * shown across several views at once. FillLinks rebuilds LinkTypes from the document and carries
 * per-type UI state over by element id, while CheckVisibility only refreshes the visibility flags
 * of the existing wrappers. The host calls OnPartContextSelected, OnViewChanged,
 * OnDocumentModified and Refresh, which choose between a full rebuild, a visibility refresh or
 * pruning deleted items, and then re-raise the template-related properties. Document writes run
 * through RevitEvent.Run inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using mprVisibility.Enums;
using mprVisibility.Models;
using mprVisibility.UI;
using mprVisibility.Utils;
using static RenbeRia.ModPlus;

namespace mprVisibility.Contexts
{
    internal class LinksPartContext : BasePartContext
    {
        /// <summary>
        /// Created on the first read of Control and reused afterwards, so ChangeTheme has nothing
        /// to restyle until then.
        /// </summary>
        private LinksControl _control;

        public LinksPartContext()
        {
            LinkTypes = new ObservableCollection<LinkTypeWrapper>();
            // HasLinks is computed from Count and has no setter, so every add, remove or clear of
            // LinkTypes raises its change notification here.
            LinkTypes.CollectionChanged += (_, _) => OnPropertyChanged("HasLinks");
        }

        public override string Name => "LinksPartContext";

        public override string DisplayName => Language.GetItem("t2");

        public override UserControl Control => _control ?? (_control = new LinksControl());

        /// <summary>Revit link types</summary>
        public ObservableCollection<LinkTypeWrapper> LinkTypes { get; }

        public bool HasLinks => LinkTypes.Count > 0;

        public bool IsVisibleMessageAboutTemplate
        {
            get
            {
                // True only when there is at least one link and ViewUtils reports the link
                // overrides of the target view as governed by a view template; with an empty list
                // the message stays hidden on any view.
                return HasLinks && ViewUtils.IsControlledByViewTemplate(ViewGraphicsOverrideType.RvtLinks, out _);
            }
        }

        public string MessageAboutTemplate
        {
            get
            {
                // The text follows the template behaviour setting; a value other than the three
                // handled ones throws, so a new enum member needs its own branch here.
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.EnableTemporaryMode)
                    return Language.GetItem("t27-2");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.ChangeTemplate)
                    return Language.GetItem("t27");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return Language.GetItem("t27-3");
                throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEnabledViewChange
        {
            get
            {
                // Editing is blocked only when the template message is showing and the setting is
                // DisableModification; in the other two modes the tree stays enabled even on a
                // templated view.
                if (IsVisibleMessageAboutTemplate
                    && MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.DisableModification)
                    return false;
                return true;
            }
        }

        public ICommand TreeItemCheckStatusChangedCommand
        {
            get
            {
                // A new command is built on every read; its action is queued through
                // RevitEvent.Run and wrapped by SafeExecute, so the transaction runs from that
                // event rather than from the click.
                return new RelayCommand<MultiBindingValues>(
                    objects => RevitEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        using (var t = new Transaction(UiApplication.ActiveUIDocument.Document, Language.GetItem("t19")))
                        {
                            t.Start();
                            // Values[0] is the item whose checkbox changed and Values[1] the list
                            // it must stay in step with; if the first is not a BaseVisElement the
                            // transaction still starts and commits with nothing changed.
                            if (objects.Values[0] is BaseVisElement visElement)
                            {
                                Collection<ElementId> elementIds = new Collection<ElementId> { visElement.Id };
                                List<BaseVisElement> related = ((IList<object>)objects.Values[1]).OfType<BaseVisElement>().ToList();
                                // Propagation happens only when the clicked item is itself in the
                                // related list; each other element then takes the clicked item's
                                // flag and its id joins the batch, so a single hide or unhide call
                                // covers them all.
                                if (related.Contains(visElement))
                                {
                                    foreach (var e in related.Where(i => i != visElement))
                                    {
                                        // Instances whose IsVisible is false are left out
                                        // entirely: their flag is not changed and their ids are
                                        // not sent to Revit.
                                        if (e is LinkInstanceWrapper && !e.IsVisible)
                                            continue;
                                        e.IsVisibleOnCurrentView = visElement.IsVisibleOnCurrentView;
                                        elementIds.Add(e.Id);
                                    }
                                }

                                // The view to modify is chosen by ViewUtils for the links override
                                // type, so the template behaviour setting decides which view is
                                // actually written.
                                var view = ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.RvtLinks);
                                // The clicked item's new flag sets the direction for the whole
                                // batch.
                                if (visElement.IsVisibleOnCurrentView)
                                    view.UnhideElements(elementIds);
                                else
                                    view.HideElements(elementIds);
                            }

                            t.Commit();
                        }
                    })));
            }
        }

        public ICommand HideOnViewsCommand
        {
            get
            {
                return new RelayCommand<IList<object>>(
                    objects => RevitEvent.Run(() => SafeExecute.Execute(() => ShowHideMultiple(objects, false))));
            }
        }

        public ICommand ShowOnViewsCommand
        {
            get
            {
                return new RelayCommand<IList<object>>(
                    objects => RevitEvent.Run(() => SafeExecute.Execute(() => ShowHideMultiple(objects, true))));
            }
        }

        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
            // Link element ids belong to one document, so a document switch needs a full rebuild;
            // within the same document only visibility can differ between views, so the cheaper
            // refresh is enough.
            if (docChanged)
                FillLinks();
            else
                CheckVisibility();

            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnDocumentModified(Autodesk.Revit.DB.Events.DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Views);
            ElementCategoryFilter linkFilter = new ElementCategoryFilter(BuiltInCategory.OST_RvtLinks);
            // The branches are exclusive and tested in this order: an empty element or any
            // modified view refreshes visibility, otherwise an added link rebuilds the list,
            // otherwise only deletions are handled; a change that both adds a link and modifies a
            // view therefore only refreshes visibility.
            if (hasEmptyElement || e.GetModifiedElementIds(categoryFilter).Any())
            {
                // перезапись обновляет информацию о видимости
                CheckVisibility();
            }
            else if (e.GetAddedElementIds(linkFilter).Any())
            {
                FillLinks();
            }
            else
            {
                // Проверяем удаленные элементы
                foreach (var deletedElementId in e.GetDeletedElementIds())
                {
                    // The loop runs backwards so RemoveAt does not shift indexes still to be
                    // visited; continue skips the instance scan of a type that has just been
                    // removed.
                    for (int i = LinkTypes.Count - 1; i >= 0; i--)
                    {
                        var item = LinkTypes[i];
                        if (item.Id == deletedElementId)
                        {
                            LinkTypes.RemoveAt(i);
                            continue;
                        }

                        // Проверяем нет ли вложенных элементов
                        for (int j = item.LinkInstances.Count - 1; j >= 0; j--)
                        {
                            if (item.LinkInstances[j].Id == deletedElementId)
                            {
                                // removal
                                item.LinkInstances.RemoveAt(j);
                            }
                        }
                    }
                }
            }

            // Raised on every branch, because a view or template change can alter whether the
            // template message shows.
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnPartContextSelected()
        {
            // при выборе вкладки - заполняем
            FillLinks();
        }

        public override void Refresh()
        {
            FillLinks();
            // Rebuilds even if nothing changed, then re-raises the template properties;
            // MainContext calls this after the template behaviour setting changes.
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void ChangeTheme()
        {
            if (_control != null)
                WindowHelpers.ChangeStyleForResourceDictionary(_control.Resources);
        }

        /// <summary>Заполнение списка связей</summary>
        private void FillLinks()
        {
            SafeExecute.Execute(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();

                // Сохраняем состояния
                var states = LinkTypes.ToDictionary(t => t.Id, t => new StateCacheItem(t));

                // Clearing happens before the null checks, so with no active document the tab ends
                // up empty instead of showing stale links.
                LinkTypes.Clear();

                var uiDoc = UiApplication.ActiveUIDocument;
                if (uiDoc == null)
                    return;
                var doc = uiDoc.Document;
                if (doc == null)
                    return;

                // Every IsHidden test in this rebuild uses this single read target.
                View activeView = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.RvtLinks);

                OrdinalStringComparer ordinalStringComparer = new OrdinalStringComparer();

                // All link instances are collected once and consumed type by type below, instead
                // of querying the document again for each type.
                List<RevitLinkInstance> wrappedLinkInstances = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(RevitLinkInstance))
                    .OfType<RevitLinkInstance>()
                    .ToList();

                foreach (var linkTypeWrapper in new FilteredElementCollector(doc)
                             .WhereElementIsElementType()
                             .OfClass(typeof(RevitLinkType))
                             .OfType<RevitLinkType>()
                             .Select(t => new LinkTypeWrapper(t))
                             .OrderBy(t => t.Name, ordinalStringComparer))
                {
                    // Получаем необходимые элементы и удаляем их из основного списка, для ускорения поиска после
                    List<RevitLinkInstance> linkInstances = new List<RevitLinkInstance>();
                    // Iterating backwards keeps RemoveAt safe; matching is by type id, so when the
                    // loop over types ends the list holds only instances whose type was not found.
                    for (var i = wrappedLinkInstances.Count - 1; i >= 0; i--)
                    {
                        if (wrappedLinkInstances[i].GetTypeId() == linkTypeWrapper.Id)
                        {
                            linkInstances.Add(wrappedLinkInstances[i]);
                            wrappedLinkInstances.RemoveAt(i);
                        }
                    }

                    // Instances are sorted with the same ordinal comparer as types, so the tree
                    // order is the same on every rebuild.
                    foreach (var linkInstance in linkInstances.OrderBy(i => i.Name, ordinalStringComparer))
                    {
                        // TrimStart removes leading characters belonging to the type name's
                        // character set rather than the name as a prefix: with type "Site.rvt" and
                        // instance "Site.rvt : 2 : Location", stripping stops at the space and
                        // gives " : 2 : Location".
                        LinkInstanceWrapper wrapper = new LinkInstanceWrapper(linkInstance, linkInstance.Name.TrimStart(linkTypeWrapper.Name.ToCharArray()));
                        // The checkbox value is the inverse of IsHidden on the read target view.
                        wrapper.IsVisibleOnCurrentView = !linkInstance.IsHidden(activeView);
                        linkTypeWrapper.LinkInstances.Add(wrapper);
                    }

                    // The type element is fetched again by id to test its own hidden state on the
                    // same view.
                    linkTypeWrapper.IsVisibleOnCurrentView = !doc.GetElement(linkTypeWrapper.Id).IsHidden(activeView);
                    LinkTypes.Add(linkTypeWrapper);
                }

                // Восстанавливаем состояние
                foreach (var link in LinkTypes)
                {
                    // Types that were not in the list before the rebuild have no cached entry and
                    // keep their default state.
                    if (states.TryGetValue(link.Id, out StateCacheItem item))
                        link.RestoreState(item);
                }

                MainControl.AddToLog($"Fill: {sw.Elapsed}");
            });
        }

        private void CheckVisibility()
        {
            SafeExecute.Execute(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();

                View activeView = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.RvtLinks);
                // The document comes from the target view, not from ActiveUIDocument.
                Document doc = activeView.Document;

                foreach (LinkTypeWrapper itemWrapper in LinkTypes)
                {
                    Element linkType = doc.GetElement(itemWrapper.Id);
                    // A wrapper whose element no longer resolves keeps its previous flag.
                    if (linkType != null)
                        itemWrapper.IsVisibleOnCurrentView = !linkType.IsHidden(activeView);

                    // Instances are re-read only under visible types; under a hidden type their
                    // flags stay as last set.
                    if (itemWrapper.IsVisibleOnCurrentView)
                    {
                        foreach (LinkInstanceWrapper linkInstanceWrapper in itemWrapper.LinkInstances)
                        {
                            Element linkInstance = doc.GetElement(linkInstanceWrapper.Id);
                            if (linkInstance != null)
                                linkInstanceWrapper.IsVisibleOnCurrentView = !linkInstance.IsHidden(activeView);
                        }
                    }
                }

                MainControl.AddToLog($"Check visibility: {sw.Elapsed}");
            });
        }

        private void ShowHideMultiple(IList<object> objects, bool show)
        {
            // With no target views the method returns before any transaction is opened.
            var viewsId = ViewUtils.GetViewsForMultipleVisibilityChange();
            if (viewsId == null || viewsId.Count == 0)
                return;
            List<ElementId> elementIds = new List<ElementId>();
            // Any mix of types and instances is accepted; items that are not BaseVisElement are
            // ignored, and an empty result returns before the transaction.
            foreach (var linkTypeWrapper in objects.OfType<BaseVisElement>())
            {
                elementIds.Add(linkTypeWrapper.Id);
            }

            if (elementIds.Count == 0)
                return;

            var doc = UiApplication.ActiveUIDocument.Document;
            // A single transaction covers every view, so the change is one undo step; its title
            // depends on the direction.
            using (var t = new Transaction(doc, Language.GetItem(show ? "t11" : "t10")))
            {
                t.Start();
                foreach (var viewId in viewsId)
                {
                    var view = (View)doc.GetElement(viewId);
                    // Each view passes through the write-target helper, so templated views are
                    // handled according to the user's setting before hiding or unhiding.
                    view = ViewUtils.GetTargetViewForWrite(view, ViewGraphicsOverrideType.RvtLinks);
                    if (show)
                        view.UnhideElements(elementIds);
                    else
                        view.HideElements(elementIds);
                }

                t.Commit();
            }
        }
    }
}
