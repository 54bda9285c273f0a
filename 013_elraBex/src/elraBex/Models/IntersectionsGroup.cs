/*
 * Groups beam intersections and shows their levels, display sizes and grouping values as
 * comma-separated text. Each change to Intersections raises notifications for these texts and
 * IntersectionType, so listeners read them again.
 */
using System.Linq;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using elraBex.Models.ReinforcementAdvancedData;

namespace elraBex.Models;

public class IntersectionsGroup : BaseIntersectionsGroup
{
    public IntersectionsGroup(BeamsIntersectionReinforcementData defaultReinforcementData)
    {
        Intersections.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(Levels));
            OnPropertyChanged(nameof(DisplaySizes));
            OnPropertyChanged(nameof(ParametersForGrouping));
            OnPropertyChanged(nameof(IntersectionType));
        };
            
        // The group gets its own data object, filled from the passed defaults.
        ReinforcementData = new BeamsIntersectionReinforcementData();
        ReinforcementData.SetFrom(defaultReinforcementData);
    }
        
    /// <summary>
    /// Values are de-duplicated across intersections: sets {L1, L2} and {L2} give "L1, L2".
    /// </summary>
    public string Levels => string.Join(", ", Intersections.OfType<BeamsIntersection>().SelectMany(i => i.Levels).Distinct());

    public string DisplaySizes => string.Join(", ", Intersections.OfType<BeamsIntersection>().SelectMany(i => i.DisplaySizes).Distinct());

    public string ParametersForGrouping => string.Join(", ",
        Intersections.OfType<BeamsIntersection>().SelectMany(i => i.Elements.OfType<AdvancedBeam>().Select(w => w.IntersectionGroupParameterValue)).Distinct());
}
