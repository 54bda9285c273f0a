/*
 * Represents beams meeting at one point and exposes their levels, display sizes and
 * grouping-parameter values as sets of strings. Levels and DisplaySizes are filled on first read
 * and kept, while ParametersForGrouping is rebuilt on every read. GetHorizontalRebarPoints first
 * gives each beam without reinforcement data one built from the stored defaults and fitted to that
 * beam's geometry. It then takes the first beam's left-side work rebars and projects their model
 * positions onto a plane containing that beam's location line and up direction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using elraBex.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;
using RenbeRia.Utils;
using elraBex.Enums;
using ModPlusAPI.Windows;
#pragma warning disable 1591

namespace elraBex.Models;

public class BeamsIntersection : BaseIntersection
{
    /// <summary>
    /// Caches filled on the first read of Levels or DisplaySizes; nothing here resets them, so
    /// later reads return the same set.
    /// </summary>
    private HashSet<string> _levels;
    private HashSet<string> _displaySizes;

    public BeamsIntersection(IEnumerable<AdvancedBeam> beams, XYZ intersectionPoint)
        : base(beams.Select(b => (BaseLinearAdvancedElement)b).ToList(), intersectionPoint)
    {
    }

    public HashSet<string> Levels
    {
        get
        {
            if (_levels != null)
                return _levels;

            _levels = new HashSet<string>();

            foreach (AdvancedBeam element in Elements.OfType<AdvancedBeam>())
            {
                _levels.Add(element.Level);
            }

            return _levels;
        }
    }

    public HashSet<string> DisplaySizes
    {
        get
        {
            if (_displaySizes != null)
                return _displaySizes;

            _displaySizes = new HashSet<string>();

            foreach (AdvancedBeam element in Elements.OfType<AdvancedBeam>())
            {
                _displaySizes.Add(element.Geometry.DisplaySize);
            }

            return _displaySizes;
        }
    }

    public HashSet<string> ParametersForGrouping
    {
        get
        {
            // Duplicates collapse, so two beams with the same value give a single entry.
            var result = new HashSet<string>();
            foreach (var beam in Elements.OfType<AdvancedBeam>())
                result.Add(beam.IntersectionGroupParameterValue);

            return result;
        }
    }

    public IEnumerable<XYZ> GetHorizontalRebarPoints(out AdvancedBeam usedAdvancedBeam)
    {
        foreach (AdvancedBeam beam in Elements.OfType<AdvancedBeam>())
        {
            // Filling missing data first lets the chosen first beam's ReinforcementData be read
            // below.
            if (beam.ReinforcementData == null)
            {
                var rd = ReinforcementDataStorageService.LoadDefault<BeamReinforcementData>(null);
                beam.ReinforcementData = new BeamReinforcementData();
                beam.ReinforcementData.SetFrom(rd, beam.Geometry);
            }
        }
        
        // ReSharper disable once ReplaceWithSingleCallToFirstOrDefault
        usedAdvancedBeam = Elements.OfType<AdvancedBeam>().First();
        // First throws if Elements holds no AdvancedBeam.
        XYZ profileHorizontalVector = usedAdvancedBeam.Geometry.RectangularProfile.HorizontalLine.Direction;
        XYZ profileVerticalVector = usedAdvancedBeam.Geometry.RectangularProfile.VerticalLine.Direction;
        XYZ centerPoint = usedAdvancedBeam.Geometry.ProfileCurveLoop.GetCenterPoint();
        // The normal is direction × up, perpendicular to both, so projecting removes each point's
        // offset across the beam's width.
        var plane = Plane.CreateByNormalAndOrigin(
            usedAdvancedBeam.LocationLine.Direction.CrossProduct(usedAdvancedBeam.UpDirection),
            usedAdvancedBeam.LocationLine.Origin);
        // Only positions whose enum name contains "Left" are kept; the query is lazy, so
        // projection runs when the caller enumerates it.
        return usedAdvancedBeam.ReinforcementData.WorkRebarsPosition.RebarsData
            .Where(d => d.RelativeWorkRebarPosition.ToString().Contains("Left"))
            .Select(r => plane.ProjectOnto(r.GetModelPosition(centerPoint, profileHorizontalVector, profileVerticalVector)));
    }
}
