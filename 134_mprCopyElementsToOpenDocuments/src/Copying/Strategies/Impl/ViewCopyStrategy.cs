/*
 * Copies views from one open Revit document into another, together with drafting-view contents,
 * applied color fill schemes and view-template filters. CopyBatch clears two per-batch maps and
 * hands each element to the inherited Copy method. Afterwards, in one transaction, it redirects
 * target views from replaced filters to their new copies. CopyInner looks for a same-named view,
 * reconciles color schemes, and copies the view. When replacement is chosen, it repoints viewports
 * and template assignments, deletes the old view and gives the copy its name.
 * CopyViewTemplateFilters rebuilds a template's filter list in source order and reuses filters
 * already copied in this batch.
 */
namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Helpers;
    using RenbeRia.Utils;
    using Models;
    using ModPlusAPI;

    /// <summary>
    /// Стратегия копирования видов
    /// </summary>
    public class ViewCopyStrategy : CopyStrategyBase<View>
    {
        /// <summary>
        /// Maps the id of an existing target filter that was renamed and superseded to the id of
        /// the filter copied in its place. CopyViewTemplateFilters fills it, and CopyBatch consumes
        /// it once all views are copied.
        /// </summary>
        private readonly Dictionary<ElementId, ElementId> _replacements =
            new Dictionary<ElementId, ElementId>();

        /// <summary>
        /// Keyed by the lower-cased filter name. A filter copied for one template in this batch is
        /// reused by later templates, with no second copy and no second duplicate prompt.
        /// </summary>
        private readonly Dictionary<string, ElementId> _copiedFiltersByName =
            new Dictionary<string, ElementId>();

        /// <inheritdoc/>
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // Both maps are cleared so ids collected for a previous batch or another target
            // document are never reused here.
            _replacements.Clear();
            _copiedFiltersByName.Clear();

            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }

            // When no existing filter was superseded there is nothing to redirect, so no
            // transaction is opened.
            if (_replacements.Count == 0)
                return;

            // The redirection runs only after every view is copied, so it sees all replacements
            // gathered in the batch at once.
            using (var t = new Transaction(targetDocument.Document, Language.GetItem("m27")))
            {
                t.Start();
                if (settings.SuppressWarnings)
                    WarningSwallower.Set(t);

                // A failure during redirection is swallowed after rolling back, so views keep
                // referencing the renamed old filters.
                try
                {
                    FilterCopyHelper.ReplaceFiltersInViews(targetDocument.Document, _replacements);
                    t.Commit();
                }
                catch
                {
                    if (t.HasStarted())
                        t.RollBack();
                }
            }
        }

        /// <inheritdoc/>
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            View view,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // Collected before the copy, so the list holds only views that already existed; it is
            // reused later to repoint template assignments.
            var existingViews = new FilteredElementCollector(targetDocument.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .ToList();
            // A duplicate must match name, view type and template flag. For example, a floor plan
            // and a ceiling plan both named "Level 1" do not match.
            var sameView = existingViews.FirstOrDefault(v =>
                v.Name == view.Name && v.ViewType == view.ViewType && v.IsTemplate == view.IsTemplate);
            // Nothing here catches exceptions from CheckNeedReplace, such as the SkippedException
            // handled for filters below, so such an exception ends this view's copy before
            // anything is copied.
            var needReplace = CheckNeedReplace(
                () => sameView != null,
                settings.ViewsDuplicateAction,
                string.Format(Language.GetItem("m72"), view.Name, Environment.NewLine));

            // Runs before CopyElements, so same-named target schemes already hold the source
            // content when the view arrives.
            ApplyColorSchemes(originalDocument, targetDocument, view, copyPasteOptions, settings);

            var copyByElement = ElementTransformUtils.CopyElements(
                originalDocument.Document,
                new List<ElementId> { view.Id },
                targetDocument.Document,
                null,
                copyPasteOptions);
            View newView = null;
            // Only the first returned id is examined; if it is not a View, newView stays null and
            // all follow-up steps are skipped.
            if (copyByElement.Any() && targetDocument.Document.GetElement(copyByElement.First()) is View copiedView)
                newView = copiedView;

            if (newView != null)
            {
                // Element contents are copied only when both the source and the copy are drafting
                // views.
                if (view is ViewDrafting vDraft && newView is ViewDrafting newVDraft)
                    CopyViewContents(vDraft, newVDraft, copyPasteOptions);

                // Копирование фильтров шаблона вида
                if (view.IsTemplate)
                {
                    // A failure while copying template filters is logged as a warning and does not
                    // undo the view copy.
                    try
                    {
                        CopyViewTemplateFilters(view, newView, copyPasteOptions, settings);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.AddWarning(string.Format(Language.GetItem("viewTemplateFiltersCopyError"), view.Name, ex.Message));
                    }
                }

                // Viewports and template assignments are moved to the new view before the old one
                // is deleted, so sheets and views using it as a template keep a valid reference.
                if (needReplace)
                {
                    var viewports = new FilteredElementCollector(targetDocument.Document)
                        .WhereElementIsNotElementType()
                        .OfClass(typeof(Viewport))
                        .OfType<Viewport>();

                    foreach (var vp in viewports)
                    {
                        if (vp.ViewId == sameView.Id)
                            vp.ViewId = newView.Id;
                    }

                    foreach (var v in existingViews)
                    {
                        if (v.ViewTemplateId == sameView.Id)
                            v.ViewTemplateId = newView.Id;
                    }

                    // The name is read before deletion because sameView is no longer usable
                    // afterwards; the copy then takes over that name.
                    var name = sameView.Name;
                    Delete(targetDocument, sameView.Id);
                    Rename(targetDocument, newView.Id, name);
                }
            }
        }

        /// <summary>
        /// For each scheme applied to the source view, finds a target scheme with the same name and
        /// category. It skips the scheme if none exists or the content is identical. Otherwise it
        /// asks according to ColorSchemesDuplicateAction and overwrites the target scheme's content
        /// when replacement is chosen.
        /// </summary>
        private void ApplyColorSchemes(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            View view,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var sourceSchemes = ColorFillSchemeCopyHelper.GetAppliedSchemes(view);
            foreach (var sourceScheme in sourceSchemes)
            {
                var targetScheme = ColorFillSchemeCopyHelper.FindByNameAndCategory(
                    targetDocument.Document,
                    sourceScheme.Name,
                    sourceScheme.CategoryId);
                if (targetScheme == null)
                    continue;

                if (ColorFillSchemeCopyHelper.HasSameContent(
                    originalDocument.Document,
                    sourceScheme,
                    targetDocument.Document,
                    targetScheme))
                {
                    continue;
                }

                // The delegate always returns true because reaching this point already proves a
                // differing scheme with the same name exists.
                var needReplace = CheckNeedReplace(
                    () => true,
                    settings.ColorSchemesDuplicateAction,
                    string.Format(Language.GetItem("colorSchemeExists"), sourceScheme.Name, Environment.NewLine));
                if (!needReplace)
                    continue;

                ColorFillSchemeCopyHelper.ReplaceContent(
                    originalDocument.Document,
                    targetDocument.Document,
                    sourceScheme,
                    targetScheme,
                    copyPasteOptions);
            }
        }

        /// <summary>
        /// Copies the scale, then every view-owned element that has a category other than the
        /// excluded built-in one, plus its dependent elements. The HashSet drops ids shared by
        /// overlapping dependent sets.
        /// </summary>
        private void CopyViewContents(View sourceView, View targetView, CopyPasteOptions cpOptions)
        {
            targetView.Scale = sourceView.Scale;

            var owned = new FilteredElementCollector(sourceView.Document)
                .OwnedByView(sourceView.Id);
            var ids = new HashSet<ElementId>();

            var groups = owned
                .Where(i => i.Category != null && !i.Category.Is((BuiltInCategory)(-2000055)));

            foreach (var g in groups)
            {
                foreach (var id in g.GetDependentElements(null))
                {
                    ids.Add(id);
                }

                ids.Add(g.Id);
            }

            // CopyElements is not called with an empty set, so a view with nothing eligible copies
            // only its scale.
            if (ids.Any())
                ElementTransformUtils.CopyElements(sourceView, ids, targetView, null, cpOptions);
        }

        /// <summary>
        /// Копирует фильтры шаблона вида в порядке их следования
        /// </summary>
        /// <param name="sourceView">Исходный шаблон вида</param>
        /// <param name="targetView">Новый шаблон вида, полученный копированием.</param>
        /// <param name="cpOptions">Опции копирования</param>
        /// <param name="settings">Настройки текущей вкладки</param>
        private void CopyViewTemplateFilters(View sourceView, View targetView, CopyPasteOptions cpOptions, TabSettings settings)
        {
            // Views that do not allow graphics overrides cannot hold filters, so they get none.
            if (!targetView.AreGraphicsOverridesAllowed())
                return;

            // An empty source list returns before the filters the copy already carries are
            // removed.
            var filterIds = FilterCopyHelper.GetOrderedFilterIds(sourceView);
            if (!filterIds.Any())
                return;

            // Built before any renaming and keyed case-insensitively, matching the lower-cased
            // keys of _copiedFiltersByName.
            var existingTargetFilters = new FilteredElementCollector(targetView.Document)
                .OfClass(typeof(ParameterFilterElement))
                .OfType<ParameterFilterElement>()
                .ToDictionary(f => f.Name, f => f.Id, StringComparer.OrdinalIgnoreCase);
            // Removes whatever filters the copied template brought along, so only the source's
            // ordered list is rebuilt; the snapshot avoids changing the sequence being iterated.
            foreach (var targetFilterId in FilterCopyHelper.GetOrderedFilterIds(targetView).ToList())
            {
                if (targetView.Document.GetElement(targetFilterId) is ParameterFilterElement)
                    targetView.RemoveFilter(targetFilterId);
            }

            foreach (ElementId sourceFilterId in filterIds)
            {
                if (!(sourceView.Document.GetElement(sourceFilterId) is ParameterFilterElement sourceFilter))
                    continue;

                ElementId targetFilterId;
                // A hit means this filter name was already copied into the target during the
                // batch, so its id is reused without prompting.
                if (_copiedFiltersByName.TryGetValue(sourceFilter.Name.ToLowerInvariant(), out targetFilterId))
                {
                    // Фильтр уже скопирован для предыдущего вида — используется он же.
                }
                else
                {
                    var existingId = existingTargetFilters.TryGetValue(sourceFilter.Name, out var foundId)
                        ? foundId
                        : ElementId.InvalidElementId;
                    bool needReplace;

                    try
                    {
                        // The delegate reports whether a same-named filter existed in the target
                        // before the batch.
                        needReplace = CheckNeedReplace(
                            () => existingId != ElementId.InvalidElementId,
                            settings.FiltersDuplicateAction,
                            string.Format(Language.GetItem("m71"), sourceFilter.Name, Environment.NewLine));
                    }
                    catch (SkippedException)
                    {
                        // Этот фильтр пропущен — оставляем нетронутым.
                        continue;
                    }

                    // When an existing filter is kept, neither map records it, so a later template
                    // using the same filter is asked again.
                    if (existingId != ElementId.InvalidElementId && !needReplace)
                    {
                        targetFilterId = existingId;
                    }
                    else
                    {
                        // Переименовываем существующий фильтр, освобождая имя для копируемого фильтра.
                        if (existingId != ElementId.InvalidElementId &&
                            targetView.Document.GetElement(existingId) is ParameterFilterElement existingFilter)
                        {
                            // A GUID name frees the original name for the copy; the old filter
                            // stays in the document under that name.
                            existingFilter.Name = Guid.NewGuid().ToString();
                        }

                        targetFilterId = FilterCopyHelper.CopyFilter(
                            sourceView.Document,
                            sourceFilterId,
                            sourceFilter.Name,
                            targetView.Document,
                            cpOptions);

                        // When the copy fails, the old filter gets its name back and this filter
                        // is not added to the view.
                        if (targetFilterId == ElementId.InvalidElementId)
                        {
                            // Не удалось скопировать фильтр — восстанавливаем прежнее имя существующего фильтра.
                            if (existingId != ElementId.InvalidElementId &&
                                targetView.Document.GetElement(existingId) is ParameterFilterElement blockedFilter)
                            {
                                blockedFilter.Name = sourceFilter.Name;
                            }

                            continue;
                        }

                        // Recorded only when an old filter was superseded, so CopyBatch can
                        // redirect other views from it to the copy.
                        if (existingId != ElementId.InvalidElementId)
                            _replacements[existingId] = targetFilterId;

                        _copiedFiltersByName[sourceFilter.Name.ToLowerInvariant()] = targetFilterId;
                    }
                }

                // Filters are added in source order, so the resulting order matches the source
                // template. Visibility, remapped overrides and the enabled flag are read from the
                // source filter id and applied to the target id.
                targetView.AddFilter(targetFilterId);
                targetView.SetFilterVisibility(
                    targetFilterId,
                    sourceView.GetFilterVisibility(sourceFilterId));
                var overrides = FilterCopyHelper.RemapFilterOverrides(
                    sourceView.Document,
                    targetView.Document,
                    sourceView.GetFilterOverrides(sourceFilterId));
                targetView.SetFilterOverrides(targetFilterId, overrides);
                targetView.SetIsFilterEnabled(
                    targetFilterId,
                    sourceView.GetIsFilterEnabled(sourceFilterId));
            }
        }
    }
}
