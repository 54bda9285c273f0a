/*
 * Finds mechanical, piping and electrical systems whose name matches the search. The name comes
 * from a built-in parameter chosen by the system's type. When that parameter or its string value
 * is null, Element.Name is used instead. The replacement callback finds the same parameter again
 * on the element it receives and writes the new value there.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    public class SystemNameScope : SearchScope
    {
        public override string Name => "SystemNameScope";

        public override string DisplayName => Language.GetItem("systemName");

        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            var doc = uiApplication.ActiveUIDocument.Document;
            // The three class filters are combined in a LogicalOrFilter, so one collector pass
            // returns elements of any of the three classes.
            var systemsFilter = new List<ElementFilter>
            {
                new ElementClassFilter(typeof(MechanicalSystem)),
                new ElementClassFilter(typeof(PipingSystem)),
                new ElementClassFilter(typeof(ElectricalSystem))
            };

            // ToElements builds the full list before the loop starts.
            var systems = GetCollector(uiApplication, searchSettings)
                .WherePasses(new LogicalOrFilter(systemsFilter))
                .ToElements();

            foreach (var system in systems)
            {
                Parameter parameter;
                // Electrical systems use the circuit name parameter, while mechanical and piping
                // systems use the system name parameter. Any other type is skipped.
                switch (system)
                {
                    case ElectricalSystem electricalSystem:
                        parameter = electricalSystem.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME);
                        break;
                    case MechanicalSystem mechanicalSystem:
                        parameter = mechanicalSystem.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
                        break;
                    case PipingSystem pipingSystem:
                        parameter = pipingSystem.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
                        break;
                    default:
                        continue;
                }

                // If the parameter exists and holds a string such as "Supply 1", that string is
                // used. A missing parameter or a null string falls back to the element's Name.
                var systemName = parameter?.AsString() ?? system.Name;

                // Systems with an empty or null name are skipped before matching.
                if (string.IsNullOrEmpty(systemName))
                    continue;

                var result = IsMatchSearchCriteria(systemName, searchSettings);
                if (string.IsNullOrEmpty(result))
                    continue;

                // The item shows the resolved system name rather than Element.Name.
                yield return new ElementSearchResultItem(system, systemName, result, DisplayName, (element, newValue) =>
                {
                    Parameter param;
                    // The lookup is repeated on the element the item passes in, with the same
                    // parameter per type as when searching.
                    switch (element)
                    {
                        case ElectricalSystem circuit:
                            param = circuit.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME);
                            break;
                        case MechanicalSystem mechanical:
                            param = mechanical.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
                            break;
                        case PipingSystem piping:
                            param = piping.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
                            break;
                        default:
                            param = null;
                            break;
                    }

                    // If the parameter is missing or read-only, nothing is written and no
                    // exception is raised. There is no fallback to Element.Name here.
                    if (param != null && !param.IsReadOnly)
                        param.Set(newValue);
                });
            }
        }
    }
}
