/*
 * Dimensions reinforcement zones on the active plan view. ProcessZones, handed to
 * RenbeRiaEvent.Run by Process, wraps the selected elements and keeps the zones that are defined
 * and have boundary lines. In one transaction it gives each zone two dimensions, one on the up or
 * down side and one on the right or left side, each built by CreateZoneDimension on an offset line
 * made by the zone wrapper. Unlike the column dimensions, there is no both-sides option and no
 * second, overall dimension.
 */
namespace mprInteriorPlanDimensions.Services
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Enums;
    using Models.Wrappers;
    using ModPlusAPI;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// Размеры зон армирования: по границам зоны с двух сторон (сверху или снизу, слева или справа), с
    /// привязкой к ближайшей оси
    /// </summary>
    public class ReinforcementsService : BaseService
    {
        private readonly ReinforcementZonesConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReinforcementsService"/> class.
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        public ReinforcementsService(ReinforcementZonesConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
        }

        /// <inheritdoc />
        public override void Process()
        {
            SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(ProcessZones));
        }

        private void ProcessZones()
        {
            // Zones with null or empty Lines are dropped before any line is built from them.
            var zones = _configuration.ReinforcementZonesSelectorContext.Elements
                .Select(e => new ReinforcementZonesWrapper(e))
                .Where(z => z.IsDefined && z.Lines != null && z.Lines.Any())
                .ToList();
            // An empty selection returns without starting a transaction.
            if (!zones.Any())
                return;

            var grids = _configuration.ReinforcementZonesBindToGrid
                ? GetGrids(_configuration.GridSelectorContext.Elements)
                : new System.Collections.Generic.List<LinearGridWrapper>();
            var doc = UiApplication.ActiveUIDocument.Document;
            var view = UiApplication.ActiveUIDocument.ActiveGraphicalView;
            // Scaled like the column offsets so the gap stays the same on the sheet; at scale 100
            // it is 100 times the converted setting.
            var offset = _configuration.ReinforcementZonesOffset.MmToFt() * view.Scale;
            // The cast needs a plan view, which CommandAvailability requires; the cut-plane
            // elevation sets the height of the dimension lines built by the zone wrapper.
            var elevation = ((ViewPlan)view).GetViewPlanCutPlaneElevation();
            // Top and Right keep the view directions; the other positions use their opposites.
            var up = _configuration.ReinforcementZonesHorizontalDimensionsPosition == HorizontalDimensionsPosition.Top
                ? view.UpDirection
                : view.UpDirection.Negate();
            var right = _configuration.ReinforcementZonesVerticalDimensionsPosition == VerticalDimensionsPosition.Right
                ? view.RightDirection
                : view.RightDirection.Negate();

            // All zones share one transaction, so the run is a single undo step.
            using (var transaction = new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h49")}"))
            {
                transaction.Start();
                foreach (var zone in zones)
                {
                    // the zone's side facing the chosen direction: a dimension beside it measures across that direction
                    var zoneUp = zone.GetDirection(up);
                    // The up-side line comes from VerticalOffsetLine and the right-side line from
                    // HorizontalOffsetLine; the same resolved direction is also passed as the side
                    // whose references are measured.
                    CreateZoneDimension(zone, zone.VerticalOffsetLine(zoneUp, offset, elevation), zoneUp, grids);
                    var zoneRight = zone.GetDirection(right);
                    CreateZoneDimension(zone, zone.HorizontalOffsetLine(zoneRight, offset, elevation), zoneRight, grids);
                }

                transaction.Commit();
            }
        }

        private void CreateZoneDimension(ReinforcementZonesWrapper zone, Line line, XYZ side, System.Collections.Generic.List<LinearGridWrapper> grids)
        {
            // The references from GetReferences get the nearest grid appended, making it one more
            // witness of the same dimension; when no grid is found, the zone boundaries alone are
            // dimensioned.
            var references = zone.GetReferences(side);
            var grid = GetNearestGrid(grids, zone.CenterPoint, side);
            if (grid != null)
                references.Append(grid.Reference);
            CreateDimension(line, references);
        }
    }
}
