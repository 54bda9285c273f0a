/*
 * Drives the categories page of the visibility panel: it builds a tree of category-type wrappers
 * holding category and subcategory wrappers from the active document's categories, keeps their
 * checked states in step with the current view, and writes user changes back through Revit
 * transactions. FillCategories rebuilds the tree and carries over per-node UI state,
 * CheckVisibility only rereads visibility into the existing tree, and Search filters and expands
 * it by name. The three commands run their work through RenbeRiaEvent.Run and SafeExecute.Execute.
 * While they write, _skipDocumentModifiedEvent makes OnDocumentModified ignore the changes they
 * cause, and the last delegate given to SafeExecute clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using mprVisibility.Models;
using mprVisibility.UI;
using mprVisibility.Utils;
using ViewUtils = mprVisibility.Utils.ViewUtils;

namespace mprVisibility.Contexts
{
    /// <summary>
    /// Holds the category tree as a bindable list and reacts to the view and document notifications
    /// declared by BasePartContext.
    /// </summary>
    internal class CategoriesPartContext : BasePartContext
    {
        /// <summary>
        /// Created lazily on first access of Control and reused afterwards, so ChangeTheme only has
        /// something to restyle once it exists.
        /// </summary>
        private CategoriesControl _control;
        /// <summary>
        /// Set while this context writes visibility in its own transaction, so OnDocumentModified
        /// does not rebuild or recheck the tree in response to those writes.
        /// </summary>
        private bool _skipDocumentModifiedEvent;
        private List<CategoryTypeWrapper> _categories;
        private string _searchValue;

        /// <summary>
        /// Starts with an empty list so FillCategories can build its state caches from Categories
        /// even before the first fill.
        /// </summary>
        public CategoriesPartContext()
        {
            Categories = new List<CategoryTypeWrapper>();
        }

        public override string Name => "CategoriesPartContext";

        public override string DisplayName => Language.GetCommonItem("categories");

        public override UserControl Control => _control ?? (_control = new CategoriesControl());

        public List<CategoryTypeWrapper> Categories
        {
            get => _categories;
            // Raises change notification only for a different instance; FillCategories always
            // assigns a fresh list, so every rebuild notifies the binding.
            private set
            {
                if (Equals(value, _categories))
                    return;
                _categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }

        public string SearchValue
        {
            get => _searchValue;
            // Every real change reruns Search, so typing filters the current tree right away.
            set
            {
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
                Search();
            }
        }

        /// <summary>
        /// Built anew on each get. The multi-binding values hold the tree items whose check state
        /// changed; only items that pass the current search filter (IsVisible) are applied, with
        /// type wrappers and category wrappers handled in separate passes.
        /// </summary>
        public ICommand TreeItemCheckStatusChangedCommand =>
         new RelayCommand<MultiBindingValues>(objects => RenbeRiaEvent.Run((() =>
         {
            SafeExecute.Execute(() =>
             {
                 var doc = ModPlus.UiApplication.ActiveUIDocument.Document;

                 var typeWrappers = new HashSet<CategoryTypeWrapper>();
                 var categoryWrappers = new HashSet<CategoryWrapper>();

                 foreach (BaseVisItem item in objects.GetAll().Where(i => i.IsVisible)) {
                     if (item is CategoryTypeWrapper typeWrapper)
                         typeWrappers.Add(typeWrapper);
                     else if (item is CategoryWrapper categoryWrapper)
                         categoryWrappers.Add(categoryWrapper);
                 }

                 // Всегда изменяем вид вручную, так как установка видимости вручную для категории определенного вида отменяет воздействие шаблона вида
                 _skipDocumentModifiedEvent = true;
                 // One transaction covers both passes, so a whole check change becomes a single
                 // undo step in Revit.
                 using (Transaction t = new Transaction(doc, Language.GetItem("t18"))) {
                     t.Start();
                     // Type wrappers are grouped by category type because each type maps to its
                     // own view graphics override type, and GetTargetViewForWrite picks the view
                     // to write for that type.
                     foreach (var group in typeWrappers.GroupBy(tw => tw.CategoryType)) {
                         var view = ViewUtils.GetTargetViewForWrite(ViewUtils.ToViewGraphicsOverrideType(group.Key));

                         foreach (CategoryTypeWrapper typeWrapper in group) {
                             if (!typeWrapper.IsEnabledViewChange) {
                                 // Если это шаблон, то не нужно каскадно изменять состояния
                                 typeWrapper.IsVisibleOnCurrentView = !typeWrapper.IsVisibleOnCurrentView;
                                 continue;
                             }

                             // A type that is allowed to change pushes its own state down to every
                             // category and subcategory wrapper and to the view; categories that
                             // no longer resolve in the document are skipped.
                             foreach (CategoryWrapper categoryWrapper in typeWrapper.Categories) {
                                 var category = Category.GetCategory(doc, categoryWrapper.Id);
                                 if (category == null)
                                     continue;
                                 categoryWrapper.IsVisibleOnCurrentView = typeWrapper.IsVisibleOnCurrentView;
                                 category.set_Visible(view, typeWrapper.IsVisibleOnCurrentView);
                                 // Подкатегории
                                 foreach (CategoryWrapper subCategoryWrapper in categoryWrapper.SubCategories) {
                                     var subCategory = Category.GetCategory(doc, subCategoryWrapper.Id);
                                     if (subCategory == null)
                                         continue;
                                     subCategoryWrapper.IsVisibleOnCurrentView = typeWrapper.IsVisibleOnCurrentView;
                                     subCategory.set_Visible(view, typeWrapper.IsVisibleOnCurrentView);
                                 }
                             }
                         }
                     }

                     // Categories whose parent type was already written above are left out so they
                     // are not written twice; the rest are grouped by parent, which is cast to
                     // CategoryTypeWrapper.
                     foreach (var group in
                         categoryWrappers
                             .Where(c => !typeWrappers.Contains<BaseVisItem>(c.Parent)) // Пропускаем, если выделен тип категории - они уже все включены выше
                             .GroupBy(c => (CategoryTypeWrapper)c.Parent)) {
                         if (!group.Key.IsEnabledViewChange) {
                             // Если это шаблон, то не нужно каскадно изменять состояния
                             foreach (var categoryWrapper in group) {
                                 categoryWrapper.IsVisibleOnCurrentView = !categoryWrapper.IsVisibleOnCurrentView;
                             }

                             continue;
                         }

                         // Unlike the type pass, a single category writes only its own state; its
                         // subcategory wrappers and their view visibility are not changed here.
                         var view = ViewUtils.GetTargetViewForWrite(ViewUtils.ToViewGraphicsOverrideType(group.Key.CategoryType));

                         foreach (var categoryWrapper in group) {
                             var category = Category.GetCategory(doc, categoryWrapper.Id);
                             if (category == null)
                                 continue;
                             category.set_Visible(view, categoryWrapper.IsVisibleOnCurrentView);
                         }
                     }

                     t.Commit();
                 }
             },
             () => { },
             () => _skipDocumentModifiedEvent = false);
         })));

        /// <summary>
        /// Hides the selected items on the views chosen for multiple change; the skip flag is
        /// raised inside ShowHideMultiple and cleared by the last SafeExecute delegate.
        /// </summary>
        public ICommand HideOnViewsCommand =>
         new RelayCommand<IList<object>>(objects =>
         {
             RenbeRiaEvent.Run((() =>
             {
                 SafeExecute.Execute(() => ShowHideMultiple(objects, false),
                     () => { },
                     () => _skipDocumentModifiedEvent = false);
             }));
         });

        /// <summary>
        /// Same flow as HideOnViewsCommand, with show passed as true.
        /// </summary>
        public ICommand ShowOnViewsCommand =>
         new RelayCommand<IList<object>>(objects =>
         {
             RenbeRiaEvent.Run((() =>
             {
                 SafeExecute.Execute(() => ShowHideMultiple(objects, true),
                     () => { },
                     () => _skipDocumentModifiedEvent = false);
             }));
         });

        /// <summary>
        /// A new document or view type can change which categories are listed and which view
        /// controls them, so the tree is rebuilt; otherwise only the checked states are reread.
        /// </summary>
        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
            if (docChanged || viewTypeChanged)
                FillCategories();
            else
                CheckVisibility();
        }

        /// <summary>
        /// hasEmptyElement triggers a full rebuild and viewTemplateChanged a visibility recheck;
        /// both can run for the same event.
        /// </summary>
        public override void OnDocumentModified(DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
            if (_skipDocumentModifiedEvent)
                return;

            if (hasEmptyElement)
                FillCategories();

            if (viewTemplateChanged)
                CheckVisibility();
        }

        public override void OnPartContextSelected()
        {
            FillCategories();
        }

        public override void Refresh()
        {
            FillCategories();
        }

        public override void ChangeTheme()
        {
            if (_control != null)
                _control.Resources.ChangeStyleForResourceDictionary();
        }

        /// <summary>
        /// Rebuilds the tree from the active document, then restores per-node UI state from the old
        /// tree. Returns without touching the tree when there is no active document.
        /// </summary>
        private void FillCategories()
        {
            UIDocument uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            if (uiDoc == null)
                return;
            Document doc = uiDoc.Document;
            if (doc == null)
                return;
            Stopwatch st = Stopwatch.StartNew();
            // The old tree is snapshotted first, keyed by category type for type nodes and by
            // element id for category nodes, because all wrappers are recreated below. Subcategory
            // wrappers are not snapshotted.
            var cache = Categories.ToDictionary(c => c.CategoryType, c => new StateCacheItem(c));
            var categoriesCache = Categories.SelectMany(ct => ct.Categories)
                .ToDictionary(c => c.Id, c => new StateCacheItem(c));
            List<CategoryTypeWrapper> newCategories = new List<CategoryTypeWrapper>();
            var cats = new Dictionary<CategoryType, List<Category>>();
            // Only categories with negative ids are taken, sorted by name with an ordinal
            // comparer, then bucketed by category type; Internal and Invalid types are dropped.
            // Each bucket keeps the name order because categories arrive already sorted.
            foreach (Category c in ModPlus.UiApplication.ActiveUIDocument.Document.Settings.Categories.OfType<Category>()
                .Where(c => c.Id.IsNegative()).OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                var ctId = c.CategoryType;
                switch (ctId)
                {
                    case CategoryType.Internal:
                    case CategoryType.Invalid:
                        break;
                    default:
                        if (cats.TryGetValue(ctId, out var list))
                        {
                            list.Add(c);
                        }
                        else
                        {
                            cats[ctId] = new List<Category>(1) { c };
                        }

                        break;
                }
            }

            // Type nodes come out in enum order of the category type. For each type,
            // IsControlledByViewTemplate supplies both the template flag and the view the
            // categories are checked against.
            foreach (var kvp in cats.OrderBy(p => p.Key))
            {
                var ct = new CategoryTypeWrapper(kvp.Key);
                ct.IsVisibleMessageAboutTemplate = ViewUtils.IsControlledByViewTemplate(ViewUtils.ToViewGraphicsOverrideType(kvp.Key), out Autodesk.Revit.DB.View currentView);

                foreach (var cat in kvp.Value)
                {
                    // Если вид не управляет видимостью
                    if (!cat.get_AllowsVisibilityControl(currentView))
                        continue;
                    var c = new CategoryWrapper(cat, currentView);
                    c.CheckVisibility(currentView);
                    ct.AddCategory(c);
                }
                // After the children are filled the type's own state is derived from its
                // categories. A type whose categories all fail the visibility-control check is
                // still added, with no children.
                ct.ChangeIsVisibleOnCurrentViewByCategories();

                newCategories.Add(ct);
            }

            // Saved state is restored onto matching new nodes; a node with no match, such as a
            // type not present in the old tree, keeps the state its constructor gave it.
            foreach (CategoryTypeWrapper categoryTypeWrapper in newCategories)
            {
                if (cache.TryGetValue(categoryTypeWrapper.CategoryType, out StateCacheItem item))
                    categoryTypeWrapper.RestoreState(item);

                foreach (CategoryWrapper categoryWrapper in categoryTypeWrapper.Categories)
                {
                    if (categoriesCache.TryGetValue(categoryWrapper.Id, out StateCacheItem categoryWrapperItem))
                    {
                        categoryWrapper.RestoreState(categoryWrapperItem);
                    }
                }
            }

            Categories = newCategories;

            // The new wrappers have not been filtered yet, so an active search is reapplied to
            // them.
            if (!string.IsNullOrEmpty(SearchValue))
                Search();

            MainControl.AddToLog($@"Fill: {st.Elapsed}", false);
        }

        /// <summary>
        /// Rereads visibility into the existing tree without rebuilding it; used when only the
        /// view's state may differ, not the list of categories.
        /// </summary>
        private void CheckVisibility()
        {
            Stopwatch st = Stopwatch.StartNew();
            foreach (CategoryTypeWrapper categoryTypeWrapper in Categories)
            {
                // The template flag and view are refreshed per type since each type maps to its
                // own override type and may resolve to a different view.
                categoryTypeWrapper.IsVisibleMessageAboutTemplate = ViewUtils.IsControlledByViewTemplate(ViewUtils.ToViewGraphicsOverrideType(categoryTypeWrapper.CategoryType), out Autodesk.Revit.DB.View currentView);

                foreach (CategoryWrapper categoryWrapper in categoryTypeWrapper.Categories)
                {
                    categoryWrapper.CheckVisibility(currentView);
                }

                categoryTypeWrapper.ChangeIsVisibleOnCurrentViewByCategories();
            }

            MainControl.AddToLog($@"Check visibility: {st.Elapsed}", false);
        }

        /// <summary>
        /// Filters by case-insensitive substring match on names. An empty value shows every
        /// category and subcategory and collapses categories, but leaves type nodes expanded as
        /// they were.
        /// </summary>
        private void Search()
        {
            if (string.IsNullOrEmpty(SearchValue))
            {
                foreach (CategoryTypeWrapper categoryTypeWrapper in Categories)
                {
                    foreach (CategoryWrapper categoryWrapper in categoryTypeWrapper.Categories)
                    {
                        categoryWrapper.IsVisible = true;
                        categoryWrapper.IsExpanded = false;
                        foreach (var subCategory in categoryWrapper.SubCategories)
                        {
                            subCategory.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                foreach (CategoryTypeWrapper categoryTypeWrapper in Categories)
                {
                    bool isExpanded = false;
                    // A type node is only ever expanded here, never collapsed, so earlier
                    // expansion survives a narrower search.
                    foreach (CategoryWrapper categoryWrapper in categoryTypeWrapper.Categories)
                    {
                        categoryWrapper.IsVisible = categoryWrapper.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1;
                        if (categoryWrapper.IsVisible)
                            isExpanded = true;
                        foreach (var subCategory in categoryWrapper.SubCategories)
                        {
                            subCategory.IsVisible = subCategory.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1;
                            if (subCategory.IsVisible)
                            {
                                categoryWrapper.IsExpanded = true;
                                isExpanded = true;
                            }
                        }

                        // This overrides the assignment made in the subcategory loop: a category
                        // expands only when some subcategory matched, and is then shown even if
                        // its own name did not match. For example, searching "hidden" first hides
                        // a category named Walls, then shows and expands it if it has a
                        // subcategory named Hidden Lines.
                        categoryWrapper.IsExpanded = categoryWrapper.SubCategories.Any(sc => sc.IsVisible);
                        if (categoryWrapper.IsExpanded)
                            categoryWrapper.IsVisible = true;
                    }

                    if (isExpanded)
                        categoryTypeWrapper.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Sets one visibility state for the selected categories on every view returned by
        /// GetViewsForMultipleVisibilityChange, within one transaction, then rereads the tree.
        /// Returns early when there are no such views or nothing applicable is selected.
        /// </summary>
        private void ShowHideMultiple(IList<object> objects, bool show)
        {
            var viewsContainsVisibilityFilter = ViewUtils.GetViewsForMultipleVisibilityChange();
            if (viewsContainsVisibilityFilter == null || viewsContainsVisibilityFilter.Count == 0)
                return;

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            var categoryWrappers = new HashSet<CategoryWrapper>();

            // A directly selected category is taken alone, without its subcategories, and only
            // when its type allows view changes.
            foreach (var categoryWrapper in objects.OfType<CategoryWrapper>())
            {
                if (!((CategoryTypeWrapper)categoryWrapper.Parent).IsEnabledViewChange)
                {
                    continue;
                }

                categoryWrappers.Add(categoryWrapper);
            }

            // A selected type contributes every category and subcategory under it; the HashSet
            // drops duplicates when a category is also selected on its own.
            foreach (var typeWrapper in objects.OfType<CategoryTypeWrapper>())
            {
                if (!typeWrapper.IsEnabledViewChange)
                {
                    continue;
                }
                foreach (var cWrapper in typeWrapper.Categories)
                {
                    categoryWrappers.Add(cWrapper);
                    foreach (var cWrapper2 in cWrapper.SubCategories)
                    {
                        categoryWrappers.Add(cWrapper2);
                    }
                }
            }

            if (categoryWrappers.Count == 0)
                return;

            List<Category> categories = new List<Category>();
            foreach (CategoryWrapper categoryWrapper in categoryWrappers)
            {
                var category = Category.GetCategory(doc, categoryWrapper.Id);
                if (category != null)
                {
                    categories.Add(category);
                }
            }

            // The flag is raised only once writes are about to happen; the early returns above
            // leave it unset.
            _skipDocumentModifiedEvent = true;
            ResultService rs = new ResultService();
            using (Transaction t = new Transaction(doc, Language.GetItem(show ? "t9" : "t8")))
            {
                t.Start();
                foreach (ElementId viewsContainsVisibilityFilterId in viewsContainsVisibilityFilter)
                {
                    // Grouping by category type inside each listed view lets GetTargetViewForWrite
                    // resolve the view to write for that type from the listed view.
                    foreach (var group in categories.GroupBy(c => c.CategoryType))
                    {
                        var view = ViewUtils.GetTargetViewForWrite(
                            (Autodesk.Revit.DB.View)doc.GetElement(viewsContainsVisibilityFilterId), ViewUtils.ToViewGraphicsOverrideType(group.Key));

                        foreach (var category in group)
                        {
                            // Categories the target view cannot control are not written; each is
                            // recorded as an error with the view name and shown in the result
                            // window after commit.
                            if (category.get_AllowsVisibilityControl(view))
                            {
                                category.set_Visible(view, show);
                            }
                            else
                            {
                                rs.Add(string.Format(Language.GetItem("t23"), category.Name), view.Name,
                                    ModPlusAPI.Enums.ResultItemType.Error);
                            }
                        }
                    }
                }

                t.Commit();
            }

            rs.Show(ModPlus.UiApplication.MainWindowHandle, null, "; ");

            // The tree is reread after the change so its checks match the current view again.
            CheckVisibility();
        }
    }
}
