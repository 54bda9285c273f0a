/*
 * Creates floors under Revit rooms from user configurations. Each valid configuration is paired by
 * name with a floor type of the document. Every room with positive area then gets one floor per
 * configuration whose room filter it matches. A floor's outline comes from the room's boundary
 * loops, and the outer loop can be pushed into door openings as rectangular leads. After that, the
 * floor's height offset is set and room parameters are copied to it by the configuration's rules.
 * All floors are made in one transaction, and failures are collected with the room id and shown
 * after the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace mprFloorByRoom
{
    /// <summary>
    /// Создание полов по контурам помещений в соответствии с конфигурациями
    /// </summary>
    public class FloorCreateService
    {
        /// <summary>
        /// Shorter lines can't be made, so shorter pieces of a lead are dropped (feet, about 1 mm).
        /// </summary>
        private const double MinLength = 0.003;

        /// <summary>
        /// Collects errors across a Create call. An instance used for another call still holds the
        /// earlier messages.
        /// </summary>
        private readonly ResultService _resultService = new ResultService();

        /// <summary>
        /// Создать полы: для каждого помещения и каждой корректной конфигурации, фильтру которой помещение
        /// соответствует, создаётся пол
        /// </summary>
        /// <param name="configurations">Конфигурации</param>
        /// <param name="generalSettings">Общие настройки</param>
        /// <param name="rooms">Помещения</param>
        public void Create(IEnumerable<Configuration> configurations, GeneralSettings generalSettings, IList<Room> rooms)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Without general settings, boundaries are taken at the finish face.
            var boundaryOptions = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = generalSettings?.BoundaryLocation ?? SpatialElementBoundaryLocation.Finish
            };

            // A setup without a floor type of this document has nothing to create.
            var setups = configurations
                .Where(c => c.IsValid)
                .Select(c => (Configuration: c, FloorType: Context.GetFloorTypes().FirstOrDefault(t => t.Name == c.FloorType)))
                .Where(s => s.FloorType != null)
                .ToList();
            // Nothing is opened or changed when no configuration has a floor type in this document
            // or when the room list is empty.
            if (!setups.Any() || !rooms.Any())
                return;

            using (var transaction = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transaction.Start();
                // Rooms without a positive area are skipped before any configuration is tried.
                foreach (var room in rooms.Where(r => r.Area > 0))
                {
                    foreach (var (configuration, floorType) in setups)
                    {
                        if (!configuration.RoomFilter.IsMatch(room))
                            continue;

                        // A failure is logged against the room and the loops go on, so the
                        // transaction still commits the floors that were made.
                        try
                        {
                            CreateFloor(doc, room, configuration, floorType, boundaryOptions);
                        }
                        catch (Exception exception)
                        {
                            _resultService.Add(exception.Message, room.Id.ToString(), ResultItemType.Error);
                        }
                    }
                }

                transaction.Commit();
            }

            if (!_resultService.IsEmpty())
                _resultService.Show(ModPlus.GetRevitWindowHandle());
        }

        private static void CreateFloor(
            Document doc, Room room, Configuration configuration, FloorType floorType, SpatialElementBoundaryOptions boundaryOptions)
        {
            // The floor is placed on the room's level, with the loops built from the room
            // boundary.
            var floor = Floor.Create(doc, GetCurveLoops(doc, room, configuration, boundaryOptions), floorType.Id, room.LevelId);
            // LevelOffset is taken as millimetres and converted to feet. The call is skipped when
            // the floor has no such parameter.
            floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)?.Set(((double)configuration.LevelOffset).MmToFt());

            // Only rules marked Valid are applied. A name missing on either element gives a null
            // parameter, which CopyParameterValue ignores.
            foreach (var rule in configuration.ParameterCopyRules.Where(r => r.Valid))
                CopyParameterValue(room.LookupParameter(rule.From), floor.LookupParameter(rule.To));
        }

        /// <summary>
        /// The room's boundary loops; along the walls that hold doors of the room, the outer loop goes
        /// into each door opening as the setup's lead into doors says.
        /// </summary>
        private static IList<CurveLoop> GetCurveLoops(
            Document doc, Room room, Configuration configuration, SpatialElementBoundaryOptions boundaryOptions)
        {
            // Doors are collected only when the configuration leads into doors. A door belongs to
            // this room when either its from-room or its to-room is this room.
            var doors = configuration.LeadIntoDoorType == LeadIntoDoorType.None
                ? new List<FamilyInstance>()
                : new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Doors)
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(d => d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id)
                    .ToList();

            var loops = new List<CurveLoop>();
            foreach (var segments in room.GetBoundarySegments(boundaryOptions))
            {
                var curves = segments.Select(s => s.GetCurve()).ToList();
                // Leads are added only to the first loop, taken as the outer boundary. Inner
                // loops, and every loop of a room without doors, keep their plain curves.
                if (loops.Count == 0 && doors.Any())
                {
                    // The room lies to the left of a counterclockwise loop, so the openings are to its right.
                    var side = IsCounterclockwise(curves) ? 1.0 : -1.0;
                    // Each straight segment gets leads for the doors hosted by the element that
                    // forms it. Arcs and other curves are kept as they are.
                    curves = segments
                        .SelectMany(s => s.GetCurve() is Line line
                            ? WithLeads(line, doors.Where(d => d.HostId == s.ElementId).ToList(), side, configuration, boundaryOptions)
                            : new List<Curve> { s.GetCurve() })
                        .ToList();
                }

                loops.Add(CurveLoop.Create(curves));
            }

            return loops;
        }

        /// <summary>
        /// The boundary line with a rectangular lead into each door hosted by the wall that bounds it.
        /// </summary>
        private static IEnumerable<Curve> WithLeads(
            Line line, List<FamilyInstance> doors, double side, Configuration configuration, SpatialElementBoundaryOptions boundaryOptions)
        {
            var start = line.GetEndPoint(0);
            var end = line.GetEndPoint(1);
            var direction = line.Direction;
            // Direction × Z points to the right of the line; for direction +X it gives -Y. The
            // side flips it for a clockwise loop, so it always points out of the room.
            var outward = direction.CrossProduct(XYZ.BasisZ).Multiply(side);
            var points = new List<XYZ> { start };

            // A door's position is its location point projected onto the line, in feet from the
            // start. A door without a location point gets 0, and it is dropped like any door at or
            // beyond an end.
            var openings = doors
                .Select(d => (Door: d, At: ((d.Location as LocationPoint)?.Point ?? start).Subtract(start).DotProduct(direction)))
                .Where(o => o.At > 0 && o.At < line.Length)
                .OrderBy(o => o.At);
            foreach (var (door, at) in openings)
            {
                var depth = GetLeadDepth(door, configuration, boundaryOptions);
                var halfWidth = GetDoorWidth(door) / 2;
                // The lead starts no earlier than the last point already added, so overlapping
                // doors never make the outline turn back. For example, on a 10 ft line with 2 ft
                // doors at 3 and 4, the first lead spans 2 to 4. The second would start at 3, but
                // it moves to 4 and spans 4 to 5.
                var from = Math.Max(at - halfWidth, (points.Last() - start).DotProduct(direction));
                var to = Math.Min(at + halfWidth, line.Length);
                // A lead less than MinLength deep or wide is skipped, so a zero-width door or a
                // zero lead adds nothing.
                if (depth < MinLength || to - from < MinLength)
                    continue;

                // The four corners run out from the line at from, across at full depth, and back
                // to the line at to.
                points.Add(start + direction * from);
                points.Add(start + direction * from + outward * depth);
                points.Add(start + direction * to + outward * depth);
                points.Add(start + direction * to);
            }

            points.Add(end);
            var curves = new List<Curve>();
            // Consecutive points closer than MinLength make no line, for example when a lead
            // starts right at the line's start.
            for (var i = 1; i < points.Count; i++)
            {
                if (points[i].DistanceTo(points[i - 1]) >= MinLength)
                    curves.Add(Line.CreateBound(points[i - 1], points[i]));
            }

            return curves;
        }

        /// <summary>
        /// How far the floor goes into the door opening from the room boundary, in feet
        /// </summary>
        private static double GetLeadDepth(FamilyInstance door, Configuration configuration, SpatialElementBoundaryOptions boundaryOptions)
        {
            // A door not hosted by a wall gives zero wall width, so its FullWidth and Center leads
            // become zero and are skipped.
            var wallWidth = (door.Host as Wall)?.Width ?? 0.0;

            // A boundary on the wall's centre line already lies half the wall deep in the opening.
            var boundaryDepth = boundaryOptions.SpatialElementBoundaryLocation == SpatialElementBoundaryLocation.Center
                ? wallWidth / 2
                : 0.0;
            // For a 0.6 ft wall, FullWidth gives 0.6 with a finish-face boundary and 0.3 with a
            // centre boundary. Center gives 0.3 and 0 in those cases. Value ignores the wall and
            // is read in millimetres; any other boundary location counts as zero depth.
            return configuration.LeadIntoDoorType switch
            {
                LeadIntoDoorType.FullWidth => wallWidth - boundaryDepth,
                LeadIntoDoorType.Center => (wallWidth / 2) - boundaryDepth,
                LeadIntoDoorType.Value => ((double)configuration.LeadIntoDoorValue).MmToFt(),
                _ => 0.0
            };
        }

        private static double GetDoorWidth(FamilyInstance door)
        {
            // The width is read first from the instance, then from the type's door width, then
            // from the type's family width. When none exists, the width is 0 and the door gets no
            // lead.
            var parameter = door.get_Parameter(BuiltInParameter.DOOR_WIDTH) ??
                            door.Symbol?.get_Parameter(BuiltInParameter.DOOR_WIDTH) ??
                            door.Symbol?.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
            return parameter?.AsDouble() ?? 0.0;
        }

        /// <summary>
        /// Shoelace sum over the curve end points: twice the signed plan area, positive for a
        /// counterclockwise loop, with arcs counted only by their chords. For the square (0,0),
        /// (1,0), (1,1), (0,1), the terms are 0, 1, 1 and 0, giving 2.
        /// </summary>
        private static bool IsCounterclockwise(IList<Curve> curves)
        {
            var area = 0.0;
            foreach (var curve in curves)
            {
                var p = curve.GetEndPoint(0);
                var q = curve.GetEndPoint(1);
                area += (p.X * q.Y) - (q.X * p.Y);
            }

            // A zero sum also counts as counterclockwise.
            return area >= 0;
        }

        /// <summary>
        /// Копирование значения параметра. Values of another storage type go as text in the document units
        /// </summary>
        private static void CopyParameterValue(Parameter from, Parameter to)
        {
            // Nothing is copied when either parameter is missing, the target is read-only, or the
            // source has no value.
            if (from == null || to == null || to.IsReadOnly || !from.HasValue)
                return;

            // With the same storage, the raw value is copied, so doubles stay in internal units
            // and ElementIds are copied as ids.
            if (from.StorageType == to.StorageType)
            {
                switch (from.StorageType)
                {
                    case StorageType.String:
                        to.Set(from.AsString());
                        break;
                    case StorageType.Double:
                        to.Set(from.AsDouble());
                        break;
                    case StorageType.Integer:
                        to.Set(from.AsInteger());
                        break;
                    case StorageType.ElementId:
                        to.Set(from.AsElementId());
                        break;
                }
            }
            else if (to.StorageType == StorageType.String)
            {
                // A text target gets the value as shown to the user, with its units.
                to.Set(from.AsValueString());
            }
            else
            {
                // In the remaining cases, the target parses the source's text, or its display
                // string, as a value in the document units.
                to.SetValueString(from.StorageType == StorageType.String ? from.AsString() : from.AsValueString());
            }
        }
    }
}
