/*
 * Drives a Revit panel that lists the active document's CAD link types with their controllable
 * subcategories, and applies visibility changes either to the current view or to a set of chosen
 * views. FillLinks rebuilds CadLinks from the document and carries each wrapper's UI state over
 * from the previous list, matched by element id. The commands queue work through
 * ModPlus.RevitEvent into a Revit transaction and raise _skipDocumentModifiedEvent first, so their
 * own DocumentChanged event does not trigger a refill. SafeExecute's last callback clears that
 * flag again. Other document changes either refill the whole list or only drop wrappers whose ids
 * were deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using mprVisibility.Enums;
using mprVisibility.Models;
using mprVisibility.UI;
using mprVisibility.Utils;
using RenbeRia;
using static RenbeRia.ModPlus;
using ModPlusAPI;
using ModPlusAPI.Annotations;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using ModPlusAPI.Windows.Helpers;

namespace mprVisibility.Contexts
{
    internal class CadLinksPartContext : BasePartContext
    {
        /// <summary>
        /// Created on the first read of Control; until then ChangeTheme has nothing to restyle.
        /// </summary>
        private CadLinksControl _control;

        /// <summary>
        /// True only while this context's own transaction runs; OnDocumentModified returns at once
        /// while it is set.
        /// </summary>
        private bool _skipDocumentModifiedEvent;

        public CadLinksPartContext()
        {
            // Created once and then cleared and refilled in place, so UI bindings to the same
            // collection instance stay valid.
            CadLinks = new ObservableCollection<CadLinkWrapper>();
        }

        public override string Name => "CadLinksPartContext";

        public override string DisplayName =>
            Language.GetItem("t3");

        public override UserControl Control => _control ?? (_control = new CadLinksControl());

        public ObservableCollection<CadLinkWrapper> CadLinks { get; }

        public bool HasLinks
        {
            get => CadLinks.Count > 0;
        }

        /// <summary>
        /// Shown only when at least one link is listed and the Import graphics overrides of the
        /// target view are controlled by a view template.
        /// </summary>
        public bool IsVisibleMessageAboutTemplate
        {
            get
            {
                return HasLinks &&
                       ViewUtils.IsControlledByViewTemplate(ViewGraphicsOverrideType.Import, out _);
            }
        }

        /// <summary>
        /// Сообщение о шаблоне вида
        /// </summary>
        public string MessageAboutTemplate
        {
            get
            {
                // Each of the three ViewWithTemplateBehavior values maps to its own localized
                // text; any other value throws.
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.EnableTemporaryMode)
                    return Language.GetItem("t28-2");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.ChangeTemplate)
                    return Language.GetItem("t28");
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return Language.GetItem("t27-3");
                throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEnabledViewChange
        {
            get
            {
                // Editing is turned off only when the template message applies and the setting is
                // DisableModification; in every other case it stays enabled.
                if (IsVisibleMessageAboutTemplate)
                {
                    if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                        ViewWithTemplateBehavior.DisableModification)
                        return false;
                }

                return true;
            }
        }

        public ICommand TreeItemCheckStatusChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingValues>(objects =>
                {
                    ModPlus.RevitEvent.Run(() =>
                        SafeExecute.Execute(() =>
                        {
                            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                            var visibleLinks = new HashSet<CadLinkWrapper>();
                            var visibleCategories = new HashSet<CategoryWrapper>();
                            // Only items whose IsVisible is true are applied; items that are
                            // neither link nor category wrappers are ignored, and the sets keep
                            // each wrapper once.
                            foreach (var item in objects.GetAll().Where(i => i.IsVisible))
                            {
                                if (item is CadLinkWrapper linkWrapper)
                                    visibleLinks.Add(linkWrapper);
                                else if (item is CategoryWrapper categoryWrapper)
                                    visibleCategories.Add(categoryWrapper);
                            }

                            // Set before the transaction starts so the change event raised by
                            // Commit is ignored; the third SafeExecute callback resets it even if
                            // an exception occurs.
                            _skipDocumentModifiedEvent = true;
                            using (Transaction t = new Transaction(doc, Language.GetItem("t20")))
                            {
                                t.Start();
                                var view = ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.Import);
                                foreach (var linkWrapper in visibleLinks)
                                {
                                    // An id that no longer resolves to a CADLinkType is skipped
                                    // without a message.
                                    if (doc.GetElement(linkWrapper.Id) is CADLinkType cadLink)
                                    {
                                        // A whole link is shown or hidden by switching its own
                                        // category on the target view.
                                        cadLink.Category.set_Visible(view, linkWrapper.IsVisibleOnCurrentView);
                                    }
                                }

                                foreach (var categoryWrapper in visibleCategories)
                                {
                                    // A category that cannot be found in the document returns null
                                    // and is skipped.
                                    var category = Category.GetCategory(doc, categoryWrapper.Id);
                                    if (category != null)
                                    {
                                        category.set_Visible(view, categoryWrapper.IsVisibleOnCurrentView);
                                    }
                                }

                                t.Commit();
                            }
                        },
                        () => { },
                        () => _skipDocumentModifiedEvent = false));
                });
            }
        }

        public ICommand HideOnViewsCommand
        {
            get
            {
                // ShowHideMultiple raises the skip flag itself, and only once it has found
                // categories to change; the final callback clears it in every case.
                return new RelayCommand<IList<object>>(objects =>
                    ModPlus.RevitEvent.Run(() =>
                        SafeExecute.Execute(
                            () => ShowHideMultiple(objects, false),
                            () => { },
                            () => _skipDocumentModifiedEvent = false)));
            }
        }

        public ICommand ShowOnViewsCommand
        {
            get
            {
                return new RelayCommand<IList<object>>(objects =>
                    ModPlus.RevitEvent.Run(() =>
                        SafeExecute.Execute(
                            () => ShowHideMultiple(objects, true),
                            () => { },
                            () => _skipDocumentModifiedEvent = false)));
            }
        }

        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
            // The three template-related properties depend on the current view, so they are
            // re-notified after the list is rebuilt.
            FillLinks();
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnDocumentModified(DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
            if (_skipDocumentModifiedEvent)
                return;
            // Matches elements in the import object styles category, which covers changes to CAD
            // link categories and their subcategories.
            var categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_ImportObjectStyles);
            var doc = e.GetDocument();
            // A full refill is done when the event held an element flagged as empty or when any
            // import style changed.
            if (hasEmptyElement ||
                e.GetModifiedElementIds(categoryFilter).Any())
            {
                FillLinks();
            }
            else if (e.GetAddedElementIds().Any(id => doc.GetElement(id) is CADLinkType))
            {
                FillLinks();
            }
            else
            {
                // Otherwise only deletions are handled. The loop runs backwards so RemoveAt does
                // not shift items not yet checked: with 5 items, removing index 3 leaves indices 0
                // to 2 untouched.
                foreach (var elementId in e.GetDeletedElementIds())
                {
                    for (int i = CadLinks.Count - 1; i >= 0; i--)
                    {
                        var cadLinkWrapper = CadLinks[i];
                        if (cadLinkWrapper.Id == elementId)
                        {
                            CadLinks.RemoveAt(i);
                        }
                    }
                }
            }

            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void OnPartContextSelected()
        {
            FillLinks();
        }

        public override void Refresh()
        {
            FillLinks();
            OnPropertyChanged(nameof(IsVisibleMessageAboutTemplate));
            OnPropertyChanged(nameof(MessageAboutTemplate));
            OnPropertyChanged(nameof(IsEnabledViewChange));
        }

        public override void ChangeTheme()
        {
            if (_control != null)
                _control.Resources.ChangeStyleForResourceDictionary();
        }

        private void FillLinks() => SafeExecute.Execute(() =>
        {
            Stopwatch sw = Stopwatch.StartNew();
            // UI state is cached by Id before the list is cleared, so wrappers rebuilt for the
            // same link can get it back.
            var addedItems = CadLinks.ToDictionary(
                t => t.Id,
                t => new StateCacheItem(t));

            // The list is cleared before the document checks, so with no active document the panel
            // ends up empty.
            CadLinks.Clear();
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            if (uiDoc == null)
                return;
            var doc = uiDoc.Document;
            if (doc == null)
                return;
            var view = ViewUtils.GetTargetViewForRead(ViewGraphicsOverrideType.Import);
            // Only element types of class CADLinkType are collected; import instances placed in
            // views are not read.
            var localLinks = new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfClass(typeof(CADLinkType))
                .OfType<CADLinkType>()
                .ToList();
            // Links are added in name order using OrdinalStringComparer.
            foreach (var importInstance in localLinks.OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                // Links with no category, or whose category cannot have its visibility controlled
                // on this view, are left out.
                if (importInstance.Category == null ||
                    !importInstance.Category.get_AllowsVisibilityControl(view))
                    continue;

                var wrapper = new CadLinkWrapper(importInstance);

                // Only subcategories that allow visibility control on the view are added, and each
                // reads its current visibility from that view.
                foreach (var category in importInstance.Category.SubCategories.OfType<Category>())
                {
                    if (!category.get_AllowsVisibilityControl(view))
                        continue;
                    var categoryWrapper = new CategoryWrapper(category);
                    categoryWrapper.CheckVisibility(view);
                    wrapper.AddCategory(categoryWrapper);
                }

                // Link visibility is read from its category on the view; cached state is then
                // restored only for links that were already in the previous list.
                wrapper.IsVisibleOnCurrentView = importInstance.Category.get_Visible(view);
                if (addedItems.TryGetValue(wrapper.Id, out var stateCacheItem))
                    wrapper.RestoreState(stateCacheItem);
                CadLinks.Add(wrapper);
            }
            // Logs how long the rebuild took.
            MainControl.AddToLog($"Fill: {sw.Elapsed}", false);
        });

        private void ShowHideMultiple(IList<object> objects, bool show)
        {
            // Returns quietly when no views are chosen or the selection gives null.
            var selectedViews = ViewUtils.GetViewsForMultipleVisibilityChange();
            if (selectedViews == null || selectedViews.Count == 0)
                return;

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var categories = new HashSet<Category>();
            // Category wrappers and link wrappers are merged into one set of categories, with each
            // link contributing its own category.
            foreach (var categoryWrapper in objects
                         .OfType<CategoryWrapper>())
            {
                var category = Category.GetCategory(doc, categoryWrapper.Id);
                if (category != null)
                    categories.Add(category);
            }

            foreach (var linkWrapper in objects.OfType<CadLinkWrapper>())
            {
                if (doc.GetElement(linkWrapper.Id) is CADLinkType cadLink)
                    categories.Add(cadLink.Category);
            }

            // With nothing to change, it returns before the skip flag is set and before any
            // transaction opens.
            if (categories.Count == 0)
                return;

            _skipDocumentModifiedEvent = true;
            // Gathers a warning for each category that cannot be changed on a view, and shows them
            // after the commit.
            var resultService = new ResultService();
            using (Transaction t = new Transaction(doc, Language.GetItem(show ? "t13" : "t12")))
            {
                t.Start();
                foreach (var viewId in selectedViews)
                {
                    var document = doc;
                    // Categories are grouped by CategoryType because each type maps to its own
                    // ViewGraphicsOverrideType, and that type decides which view is the write
                    // target.
                    var groupByCategoryType = categories.GroupBy(c => c.CategoryType);
                    foreach (var grouping in groupByCategoryType)
                    {
                        var graphicsOverrideType = ViewUtils.ToViewGraphicsOverrideType(grouping.Key);
                        // Each selected view id is resolved again for every override type, since
                        // the write target can differ per type.
                        var view = ViewUtils.GetTargetViewForWrite(document.GetElement(viewId) as View,
                            graphicsOverrideType);
                        foreach (var category in grouping)
                        {
                            // A category that cannot be controlled on this view is not changed;
                            // instead it adds a warning naming the category and the view.
                            if (category.get_AllowsVisibilityControl(view))
                            {
                                category.set_Visible(view, show);
                            }
                            else
                            {
                                resultService.Add(
                                    string.Format(
                                        Language.GetItem("t23"),
                                        category.Name), view.Name, ResultItemType.Warning);
                            }
                        }
                    }
                }

                t.Commit();
            }

            resultService.Show(ModPlus.UiApplication.MainWindowHandle);
        }
    }
}
