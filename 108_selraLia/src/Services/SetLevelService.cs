/*
 * Applies a list of level-change settings to elements and records which elements had their base
 * level or top level changed. For each setting, the base and top LevelModel are looked up by name,
 * elements are fetched through GetElementService, and StrategyFactory is asked for a per-element
 * strategy. All edits for one setting run in one transaction, and all settings share a
 * TransactionGroup. The group is assimilated on success and rolled back on any exception that
 * escapes the per-element handling. Problems with individual elements are reported through
 * ResultService and do not stop the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using selraLia.Enums;
using selraLia.Models;
using selraLia.Services.SetLevelStrategies;
using RenbeRia;
using RenbeRia.Utils;

namespace selraLia.Services
{
    /// <summary>
    /// Сервис для изменения уровней элементов
    /// </summary>
    public class SetLevelService
    {
        private readonly Document _doc;
        private readonly GetElementService _getElementService;
        private readonly StrategyFactory _strategyFactory;
        
        public SetLevelService()
        {
            // The document is read from the active UI document when the service is created, so the
            // service must be built while the target document is active.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _getElementService = new GetElementService();
            _strategyFactory = new StrategyFactory();
        }

        /// <summary>
        /// Изменение уровней элементов
        /// </summary>
        /// <param name="scopeType">Область действия настройки</param>
        /// <param name="configuration">Настройка</param>
        /// <param name="resultService">Результаты выполнения</param>
        /// <param name="levels">Список уровней в модели</param>
        /// <param name="visibleLevelIds">Видимые на виде уровни</param>
        public Tuple<List<ElementId>, List<ElementId>> SetLevels(ScopeType scopeType,
            Configuration configuration, ResultService resultService, List<LevelModel> levels,
            HashSet<ElementId> visibleLevelIds = null)
        {
            // These collect ids whose base level changed; modifiedTop below collects ids whose top
            // level changed, and one element can appear in both lists.
            var modifiedNormal = new List<ElementId>();
            var modifiedTop = new List<ElementId>();

            // Grouping all per-setting transactions lets Assimilate turn them into a single undo
            // step, and lets RollBack discard every one of them together.
            using (var transactionGroup = new TransactionGroup(_doc, Language.GetItem("tr1")))
            {
                transactionGroup.Start();

                try
                {
                    foreach (var setting in configuration.Settings)
                    {
                        // First throws if no level has this exact name; that exception escapes the
                        // per-element catch and rolls back the whole group.
                        var level = levels.First(l => l.Name.Equals(setting.SelectedLevelName));
                        var topLevel = levels.First(l => l.Name.Equals(setting.SelectedTopLevelName));
                        // Elements are collected again for each setting, so with the
                        // selected-element scope and no current selection the user may be prompted
                        // to pick once per setting.
                        var elements = _getElementService.GetElements(scopeType, setting.Filter);

                        // Each setting gets its own transaction, and it is committed even when
                        // some of its elements failed and were only logged.
                        using (var transaction = new Transaction(_doc, "1"))
                        {
                            transaction.Start();

                            foreach (var element in elements)
                            {
                                // This catch covers each element on its own, so one failure is
                                // reported and the loop moves on to the next element.
                                try
                                {
                                    // Для экземпляров семейств проверяем специальные условия
                                    if (element is FamilyInstance familyInstance)
                                    {
                                        // Hosted and work-plane-based families are skipped before
                                        // a strategy is chosen; doors and windows are always
                                        // allowed through.
                                        if (!CanProcessFamily(familyInstance))
                                        {
                                            resultService.Add(Language.GetItem("t11"), element.Id.ToString(), ResultItemType.OtherProblems);
                                            continue;
                                        }
                                    }

                                    // Получаем стратегию для обработки элемента
                                    var strategy = _strategyFactory.GetStrategy(element, resultService);
                                    
                                    // A null strategy happens only for curve-driven elements that
                                    // have none of the level parameters the factory checks.
                                    if (strategy == null)
                                    {
                                        resultService.Add(Language.GetItem("t3"), element.Id.ToString(), ResultItemType.Error);
                                        continue;
                                    }

                                    // This may be null when the caller passes no visible-level
                                    // set.
                                    strategy.VisibleLevelIds = visibleLevelIds;

                                    // Обработка верхнего уровня (если поддерживается стратегией)
                                    if (strategy is ITopLevel topLevelStrategy)
                                    {
                                        // The top level is handled before the lanlador.
                                        switch (topLevel.LevelType)
                                        {
                                            // NoBind takes effect only if the strategy also
                                            // implements INoTopBind; otherwise nothing happens and
                                            // the element is not counted as top-modified.
                                            case LevelType.NoBind:
                                                // Отключаем привязку верхнего уровня для элементов, которые ее поддерживают
                                                if (strategy is INoTopBind && topLevelStrategy.SetNewTopLevel(element, topLevel))
                                                {
                                                    modifiedTop.Add(element.Id);
                                                }
                                                break;
                                            // A Fake top level leaves the top constraint
                                            // unchanged.
                                            case LevelType.Fake:
                                                // Фейк-уровень, не делаем ничего
                                                break;
                                            default:
                                                // For every other top LevelType, the element counts
                                                // as modified only when the strategy reports that it
                                                // actually changed something.
                                                if (topLevelStrategy.SetNewTopLevel(element, topLevel))
                                                {
                                                    modifiedTop.Add(element.Id);
                                                }
                                                break;
                                        }
                                    }

                                    // Обработка базового уровня (кроме фейк-уровня)
                                    switch (level.LevelType)
                                    {
                                        // A Fake base level leaves the base level as it is, so a
                                        // setting can change only the top level.
                                        case LevelType.Fake:
                                            break;
                                        default:
                                            if (strategy.SetNewLevel(element, level))
                                                modifiedNormal.Add(element.Id);
                                            break;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // The setting number is one-based; for example, a failure in
                                    // the second setting is reported with 2 filled into the
                                    // message.
                                    resultService.Add(
                                        string.Format(Language.GetItem("e1"),
                                            configuration.Settings.IndexOf(setting) + 1) + ": " + exception.Message,
                                        element.Id.ToString(), 
                                        ResultItemType.Error);
                                }
                            }

                            transaction.Commit();
                        }
                    }

                    // Assimilate merges the committed transactions into one entry in the undo
                    // history.
                    transactionGroup.Assimilate();
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(
                        new Exception(Language.GetItem("e2") + ": " + exception.Message));
                    // Rolling back the group undoes transactions that were already committed for
                    // earlier settings.
                    transactionGroup.RollBack();
                }
                
                // Both lists are returned on both paths; after a rollback they still hold any ids
                // added before the exception.
                return Tuple.Create(modifiedNormal, modifiedTop);
            }
        }

        /// <summary>
        /// Проверяет, можно ли обработать семейство
        /// </summary>
        /// <param name="familyInstance">Экземпляр семейства</param>
        private bool CanProcessFamily(FamilyInstance familyInstance)
        {
            // Двери и окна
            if (familyInstance.Category.Is(BuiltInCategory.OST_Doors) ||
                familyInstance.Category.Is(BuiltInCategory.OST_Windows))
                return true;

            // Нельзя обрабатывать семейства на основе и на рабочей плоскости
            if (familyInstance.Symbol.Family.FamilyPlacementType == FamilyPlacementType.OneLevelBasedHosted ||
                familyInstance.Symbol.Family.FamilyPlacementType == FamilyPlacementType.WorkPlaneBased)
                return false;

            // Any family other than a door or window passes unless its placement type is
            // one-level-based-hosted or work-plane-based.
            return true;
        }
    }
}
