using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Utils;

namespace zenneTec.Services
{
    /// <summary>
    /// Работа с семействами деталей соединения для MEP-линий
    /// </summary>
    public class JunctionSymbolService : BaseService
    {
        /// <summary>
        /// Получить семейство тройника для типа MEP-линии
        /// </summary>
        /// <param name="curveType">Тип MEP-линии</param>
        /// <returns>Семейство тройника или null, если не найдено</returns>
        public FamilySymbol GetTeeSymbol(MEPCurveType curveType) =>
            GetJunctionSymbols(curveType)
                .FirstOrDefault(s => s.IsTeeSymbol());

        /// <summary>
        /// Проверить, что в Routing Preferences типа MEP-линии указан хотя бы один тройник
        /// </summary>
        public bool HasTeeInRoutingPreferences(MEPCurveType curveType) =>
            GetJunctionSymbols(curveType).Any(s => s.IsTeeSymbol());

        /// <summary>
        /// Проверить, что в Routing Preferences типа MEP-линии указано хотя бы одно ответвление
        /// </summary>
        public bool HasTapInRoutingPreferences(MEPCurveType curveType) =>
            GetJunctionSymbols(curveType).Any(s => s.IsTapSymbol());

        /// <summary>
        /// Only Junctions rules are read; a rule whose part id does not resolve to a family symbol
        /// is skipped.
        /// </summary>
        private IEnumerable<FamilySymbol> GetJunctionSymbols(MEPCurveType curveType)
        {
            var routingPreferenceManager = curveType.RoutingPreferenceManager;
            if (routingPreferenceManager == null)
                yield break;

            int rulesCount;
            try
            {
                // Any failure to read the rule count is treated as having no junction rules
                // instead of stopping the command.
                rulesCount = routingPreferenceManager.GetNumberOfRules(RoutingPreferenceRuleGroupType.Junctions);
            }
            catch (System.Exception)
            {
                yield break;
            }

            for (var i = 0; i < rulesCount; i++)
            {
                var rule = routingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Junctions, i);
                var element = Document.GetElement(rule?.MEPPartId);
                if (element is FamilySymbol symbol)
                    yield return symbol;
            }
        }
    }
}
