/*
 * Moves pipe fittings and cable tray fittings to a new level through the family's level parameter.
 * It resolves the target level, skips the element if it is already on that level, and otherwise
 * writes the parameter. For pipe fittings, connected connector pairs are recorded before the
 * write, and any pair that is no longer connected afterwards is reconnected.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using selraLia.Enums;
using selraLia.Models;
using RenbeRia.Utils;
using System.Linq;
using System;
using System.Collections.Generic;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Обработка элементов на уровне базовых семейств (семейство основано на уровне) с сохранением присоединенных коммуникаций
    /// </summary>
    public class BaseFamilyLevelStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _baseLevelParameter;

        public BaseFamilyLevelStrategy(ResultService resultService) : base(resultService)
        {
            // The base level is read and written through the schedule level parameter.
            _baseLevelParameter = BuiltInParameter.SCHEDULE_LEVEL_PARAM;
        }

        public override bool SetNewLevel(Element element, LevelModel levelModel)
        {
            // GetNewLevel turns the LevelModel, which may be a pseudo-level, into a concrete Level
            // for this element; a null result means none could be resolved.
            var level = GetNewLevel(element, levelModel, false);

            if (level == null)
            {
                ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            // If the element is already on the target level, it is reported as skipped and returns
            // false, so the caller does not count it as modified.
            if (IsSameLevelInParam(element, _baseLevelParameter, level))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Skip);
                return false;
            }

            // The pairs are recorded before the parameter is written, because afterwards it is not
            // possible to find out which connectors were linked.
            var connectedElementsConnectors = new List<Tuple<Connector, Connector>>();

            // В первую очередь надо отключить соединения коммуникаций до изменения уровня
            if (element.Is<FamilyInstance>(BuiltInCategory.OST_PipeFitting))
            {
                // Only pipe fittings get this connector handling; cable tray fittings handled by
                // the same strategy are moved without it.
                var allconnectors = ((FamilyInstance)element).MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                    .ToList();

                foreach (var connector in allconnectors)
                {
                    if (connector.IsConnected)
                    {
                        // получить подключаемый в данный момент элемент
                        var anotherConnector = connector.AllRefs.OfType<Connector>().ToList().FirstOrDefault();

                        if (anotherConnector == null)
                        {
                            continue;
                        }

                        connectedElementsConnectors.Add(new Tuple<Connector, Connector>(connector,
                            anotherConnector));
                    }
                }
            }

            SetLevelParam(element, _baseLevelParameter, level);

            // Присоединение трубопроводов и воздуховодов (ответврлений и т.п.)
            if (connectedElementsConnectors.Count != 0)
            {
                foreach (var tuple in connectedElementsConnectors)
                {
                    // Only pairs that are no longer connected are reconnected, so links that
                    // survived the level change are left alone.
                    if (!tuple.Item1.IsConnected)
                        tuple.Item1.ConnectTo(tuple.Item2);
                }
            }

            return true;
        }
    }
}
