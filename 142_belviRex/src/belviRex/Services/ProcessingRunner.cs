/*
 * Runs one processing pass of the plugin over the active Revit document. It checks the selection
 * mode and resets per-run caches. Then, inside a single transaction group, it collects link
 * elements, instances, types and materials as the strategies need them, finds relations, and hands
 * each strategy to StrategyProcessingService. Document mode does this once for the whole document;
 * other modes repeat it for every view the ViewSwitcher yields and then restore the view. Success
 * assimilates the group and returns the fixed Report, while any exception restores the view and is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Models;
using belviRex.Models.Collections;
using belviRex.Models.Report;
using belviRex.Models.Wrappers;
using ModPlusAPI;
using static RenbeRia.ModPlus;

namespace belviRex.Services
{
    /// <summary>
    /// Организует весь цикл одного запуска плагина: выборка, обработка и транзакции по стратегиям
    /// </summary>
    internal class ProcessingRunner
    {
        private readonly Configuration _configuration;
        private readonly SelectionMode _selectionMode;
        private readonly bool _checkState;

        public ProcessingRunner(Configuration configuration, SelectionMode selectionMode, bool checkState)
        {
            _configuration = configuration;
            _selectionMode = selectionMode;
            _checkState = checkState;
        }

        public Report Run(
            List<Strategy> strategies,
            ViewSwitcher viewSwitcher,
            List<ElementId> linkTypeIds,
            IProcessingProgress progress)
        {
            // Pick mode works only on elements selected before the run, so it fails here, before
            // any logging, cache reset or transaction.
            if (_selectionMode == SelectionMode.Pick && !SelectionService.HasPreSelectedElements())
                throw new InvalidOperationException("No pre-selected elements for SelectionMode.Pick");

            // The mode is stored on the configuration, which is then published through
            // Interop.CurrentConfiguration, before any processing starts.
            _configuration.SelectionMode = _selectionMode;
            Interop.CurrentConfiguration = _configuration;

            ProcessLog.Info(string.Format(
                Language.GetItem("msg100"),
                _configuration.DisplayName,
                _configuration.Id,
                _checkState ? ProcessingMode.Check.GetDisplayName() : ProcessingMode.Fill.GetDisplayName(),
                _selectionMode.GetDisplayName(),
                strategies.Count));

            // Times the whole run for the final msg101 entry.
            var stopwatch = Stopwatch.StartNew();

            // Кэши обработки очищаются на каждый запуск
            LossMethodsService.ClearCache();
            // Caches are cleared before collection so nothing cached by an earlier run is reused.
            InsulationService.ClearCache();
            FileAvailabilityService.Reset();

            var report = new Report(_configuration.DisplayName);

            try
            {
                // A started transaction group that is disposed without being assimilated is rolled
                // back, so leaving this block through an exception undoes every change made during
                // the run.
                using var tg = new TransactionGroup(UiApplication.ActiveUIDocument.Document, Language.GetPluginLocalName(ModPlusConnector.Instance));
                tg.Start();

                Process(strategies, report, viewSwitcher, linkTypeIds, progress);

                // msg9 is shown only in fill mode, just before the group is merged.
                if (!_checkState)
                {
                    progress.SetPrimaryText(Language.GetItem("msg9"));
                    ProcessLog.Info(Language.GetItem("msg9"));
                }

                // Assimilate merges all transactions committed inside the group into a single undo
                // entry.
                tg.Assimilate();
            }
            catch
            {
                // Откат.
                // Для различных режимов вида желательно принудительно вернуть вид,
                // который был перед запуском плагина
                viewSwitcher.Restore();
                // The view is restored here because Process restores it only after a completed
                // view loop.
                throw;
            }

            // Reached only after a successful run; on an exception no report is returned.
            report.Fixate();

            // Время выполнения процесса
            ProcessLog.Info(string.Format(Language.GetItem("msg101"), _configuration.DisplayName, stopwatch.Elapsed));

            return report;
        }

        private void Process(
           List<Strategy> strategies,
           Report report,
           ViewSwitcher viewSwitcher,
           List<ElementId> linkTypeIds,
           IProcessingProgress progress)
        {
            var revitProjectData = SelectionService.GetRevitProjectData();

            var strategyTypes = strategies.Select(s => s.StrategyType).ToList();
            // Materials are collected once and shared by every view pass; the value is null when
            // no strategy needs them.
            var allMaterialCollection = StrategyBehavior.NeedCollectMaterials(strategyTypes)
                ? SelectionService.GetMaterials()
                : null;

            // Элементы из связанных файлов собираются один раз и добавляются в каждый набор экземпляров
            var linkElements = CollectLinkElements(strategies, linkTypeIds);

            progress.Begin();

            if (_selectionMode == SelectionMode.Document)
            {
                InstanceCollection allDocInstanceCollection = null;
                if (StrategyBehavior.NeedCollectInstances(strategyTypes))
                {
                    // Document mode collects instances once, without spatial elements; a null
                    // result skips relation search but is still passed to ProcessStrategies.
                    allDocInstanceCollection = CollectInstances(linkElements, false);
                    if (allDocInstanceCollection != null)
                        DefineRelations(strategies, allDocInstanceCollection, report, progress);
                }

                var allTypeCollection = StrategyBehavior.NeedCollectTypes(strategyTypes)
                    ? SelectionService.GetTypes()
                    : null;

                ProcessStrategies(revitProjectData, strategies, allDocInstanceCollection, allTypeCollection, allMaterialCollection, report, progress);
            }
            else
            {
                var needCollectTypes = StrategyBehavior.NeedCollectTypes(strategyTypes);
                // Instances and types are collected anew for each view the switcher yields, so
                // every strategy runs once per view.
                foreach (var view in viewSwitcher)
                {
                    // When no strategy needs instances or types, each view is skipped, but the
                    // loop still walks through all of them.
                    if (!StrategyBehavior.NeedCollectInstances(strategyTypes) && !needCollectTypes)
                        continue;

                    if (_selectionMode != SelectionMode.Pick)
                        ProcessLog.Info(string.Format(Language.GetItem("msg102"), view?.Name, view?.Id));

                    // Spatial elements are added only when the active graphical view is a 3D view.
                    var instances = CollectInstances(linkElements, UiApplication.ActiveUIDocument.ActiveGraphicalView is View3D);
                    if (instances != null)
                        DefineRelations(strategies, instances, report, progress);

                    // Types come from this view's instances rather than from the whole document.
                    var types = needCollectTypes
                        ? SelectionService.GetTypes(instances)
                        : null;

                    ProcessStrategies(revitProjectData, strategies, instances, types, allMaterialCollection, report, progress);
                }

                // Reached only when the loop ends normally; on an exception Run's catch restores
                // the view instead.
                viewSwitcher.Restore();
            }
        }

        /// <summary>
        /// Собирает элементы из связанных файлов для категорий, нужных стратегиям
        /// </summary>
        private InstanceCollection CollectLinkElements(
            List<Strategy> strategies,
            List<ElementId> linkTypeIds)
        {
            // No categories (Pick mode, link collection off, or no checked rule needing links)
            // gives an empty collection rather than null, so CollectInstances can always add it.
            var categories = GetCategoriesForCollectFromLinks(strategies);
            if (categories.Count == 0)
                return new InstanceCollection(Enumerable.Empty<ElementWrapperLight>());

            ProcessLog.Info(Language.GetItem("msg103"));

            // Explicit linkTypeIds take priority; when they are null, ids saved in the document
            // are used, and those can be null too.
            var result = new InstanceCollection(SelectionService.GetElementsFromLinks(categories, linkTypeIds ?? GetSavedLinkTypeIds()));

            ProcessLog.Info(string.Format(Language.GetItem("msg104"), result.Count()));

            return result;
        }

        /// <summary>
        /// Returns null when SelectionService yields no collection; otherwise the same link
        /// elements are appended to every collection built, once per view in view modes.
        /// </summary>
        private InstanceCollection CollectInstances(InstanceCollection linkElements, bool addSpatialElements)
        {
            var instances = SelectionService.GetInstances(_selectionMode);
            if (instances == null)
                return null;

            instances.AddRange(linkElements);

            if (addSpatialElements)
                instances.AddRange(SelectionService.GetAllSpatialElements());

            return instances;
        }

        private void DefineRelations(
            List<Strategy> strategies,
            InstanceCollection instances,
            Report report,
            IProcessingProgress progress)
        {
            var stopwatch = Stopwatch.StartNew();

            progress.SetPrimaryText(Language.GetItem("msg5"));
            new InstanceRelationsService(strategies, _selectionMode, _checkState).Define(instances, progress);

            // Accumulates across views, so the report holds the total relation time of the run.
            report.FindRelationsTime += stopwatch.Elapsed;
        }

        private void ProcessStrategies(
            RevitProjectData revitProjectData,
            List<Strategy> strategies,
            InstanceCollection instances,
            TypeCollection types,
            MaterialCollection materials,
            Report report,
            IProcessingProgress progress)
        {
            progress.SetPrimaryProgressMaximum(strategies.Count);

            // Progress is 1-based: the first strategy shows 1 of strategies.Count.
            int progressValue = 1;
            foreach (var strategy in strategies)
            {
                // Checked before each strategy; an exception thrown here leaves through Run's
                // catch, which restores the view while the group is rolled back.
                progress.ThrowIfCancellationRequested();

                var strategyReport = report.GetStrategyReport(strategy);

                progress.SetPrimaryText(Language.GetItem("msg6") + " \"" + strategy.GetDisplayName() + "\"");
                progress.SetPrimaryProgressValue(progressValue);

                // A new service is created for each strategy and disposed after its results are
                // flushed.
                var strategyProcessingService = new StrategyProcessingService(strategy, strategyReport, revitProjectData, _checkState);
                using (strategyProcessingService)
                {
                    // FlushSuccessResults runs after InvokeInTransaction returns, so with
                    // per-strategy commits it follows the commit; if Process throws, neither the
                    // flush nor StopTimer runs for that strategy.
                    InvokeInTransaction(() => strategyProcessingService.Process(instances, types, materials, progress));
                    strategyProcessingService.FlushSuccessResults();
                }

                strategyReport.StopTimer();

                progressValue++;
            }
        }

        /// <summary>
        /// Only fill mode with CommitAfter.ProcessStrategy wraps each strategy in its own committed
        /// transaction inside the group; check mode and other commit settings run the action
        /// without opening a transaction here.
        /// </summary>
        private void InvokeInTransaction(Action action)
        {
            if (!_checkState && _configuration.CommitAfter == CommitAfter.ProcessStrategy)
            {
                using (var t = new Transaction(UiApplication.ActiveUIDocument.Document, "Process Strategy"))
                {
                    t.Start();

                    action.Invoke();

                    t.Commit();
                }
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Empty in Pick mode or when the configuration does not collect from linked files;
        /// otherwise the distinct categories needed by the checked rules of all strategies.
        /// </summary>
        private IList<BuiltInCategory> GetCategoriesForCollectFromLinks(IEnumerable<Strategy> strategies)
        {
            if (_selectionMode == SelectionMode.Pick || !_configuration.CollectFromLinkedFiles)
                return new List<BuiltInCategory>();

            return strategies
                .SelectMany(s => SelectionService.GetCategoriesForCollectFromLinks(s, s.Rules.Where(r => r.IsChecked)))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Возвращает идентификаторы типов связей, сохранённые в документе,
        /// если в конфигурации указаны связанные файлы
        /// </summary>
        /// <returns>Список ElementId или null, если сохранённых нет</returns>
        private List<ElementId> GetSavedLinkTypeIds()
        {
            // Null covers both cases, linked files not specified in the configuration and no saved
            // ids, so the caller sees a single "nothing saved" value.
            if (!_configuration.SpecifyLinkedFiles)
                return null;

            var typeIds = SelectionService.LoadSavedLinkTypeIds(UiApplication.ActiveUIDocument.Document);
            return typeIds.Count > 0 ? typeIds : null;
        }
    }
}
