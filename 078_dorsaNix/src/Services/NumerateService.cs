/*
 * Assigns apartment numbers to flats in a Revit model, either by walking round their entrance
 * doors or by following a user-drawn curve. The door-based overload groups flats by housing,
 * section and level elevation, finds each flat's single entrance door and picks a start flat. It
 * then orders the flats with the variant whose closed door-to-door path crosses itself least, and
 * flips that order to match the requested direction. The curve overload groups by level only and
 * orders flats by where the projected curve first crosses their room boundaries. Both keep a
 * running zero-padded counter between groups and can prefix it with a room parameter value,
 * section and housing, joined by the delimiter.
 */
namespace dorsaNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using Models;
    using Utils;

    internal partial class NumerateService
    {
        /// <summary>
        /// Fallback start number; InitNumber also writes it back into the settings when they hold
        /// no start number.
        /// </summary>
        private const string DefaultInitNumber = "1";
        private readonly NumberingSettings _numberingSettings;

        public NumerateService(NumberingSettings numberingSettings)
        {
            _numberingSettings = numberingSettings;
        }

        /// <summary>
        /// Reading this property has a side effect: a null or whitespace start number in the
        /// settings is replaced by "1", so the settings object itself then holds "1".
        /// </summary>
        private string InitNumber =>
            string.IsNullOrWhiteSpace(_numberingSettings.InitNumber)
            ? _numberingSettings.InitNumber = DefaultInitNumber
            : _numberingSettings.InitNumber;

        /// <summary>
        /// pickedRooms is keyed by "housing:section" and holds the picked point and direction for
        /// each group; an empty dictionary makes the settings' direction apply to every group.
        /// </summary>
        public void Numerate(IReadOnlyCollection<Flat> allFlats, IDictionary<string, Tuple<XYZ, Enums.NumberingDirection>> pickedRooms)
        {
            if (!allFlats.Any())
                return;
            // One storage instance is shared by every GetEntranceDoor call in this run.
            var doorsAndWindowsStorage = new DoorsAndWindowsStorage();

            // The running counter travels between groups as text; after each level it becomes the
            // formatted next value, so numbering continues unless a reset restores InitNumber.
            var initNumber = InitNumber;
            var housingParameter = _numberingSettings.HousingGroup;
            var sectionParameter = _numberingSettings.SectionGroup;
            var ordinalStringComparer = new OrdinalStringComparer();

            // When housing grouping is disabled every key is an empty string, so all flats fall
            // into one group.
            var housingGroups = allFlats.GroupBy(f => GetGroupParameterValue(f, housingParameter, _numberingSettings.HousingParameterName));
            housingGroups = housingParameter.SortDirection == Enums.SortDirection.Asc
                ? housingGroups.OrderBy(g => g.Key, ordinalStringComparer)
                : housingGroups.OrderByDescending(g => g.Key, ordinalStringComparer);

            foreach (var housingGroup in housingGroups)
            {
                // Without end-to-end numbering, each housing group starts again from the initial
                // number.
                if (!housingParameter.IsEndToEnd)
                    initNumber = InitNumber;
                var sectionGroups = housingGroup.GroupBy(f => GetGroupParameterValue(f, sectionParameter, _numberingSettings.SectionParameterName));
                sectionGroups = sectionParameter.SortDirection == Enums.SortDirection.Asc
                    ? sectionGroups.OrderBy(g => g.Key, ordinalStringComparer)
                    : sectionGroups.OrderByDescending(g => g.Key, ordinalStringComparer);
                foreach (var sectionGroup in sectionGroups)
                {
                    if (!sectionParameter.IsEndToEnd)
                        initNumber = InitNumber;
                    // Levels are always numbered bottom-up by elevation; no setting reverses this.
                    foreach (var levelGroup in sectionGroup.GroupBy(f => f.Level.Elevation).OrderBy(g => g.Key))
                    {
                        if (_numberingSettings.ResetNumberForEachLevel)
                            initNumber = InitNumber;
                        var flats = levelGroup.ToList();
                        // Walks backwards so RemoveAt(i) never shifts a flat that has not been
                        // visited yet.
                        for (int i = flats.Count - 1; i >= 0; i--)
                        {
                            var flat = flats[i];
                            flat.Housing = housingGroup.Key;
                            flat.Section = sectionGroup.Key;
                            flat.EntranceDoor = GetEntranceDoor(flat, doorsAndWindowsStorage, out var problems);
                            // A flat without an entrance door gets a problem message, with any
                            // room problems appended line by line, and is dropped from this level,
                            // so it receives no number.
                            if (flat.EntranceDoor == null)
                            {
                                if (problems.Any())
                                {
                                    flat.ProblemMessages.Add(new ProblemMessage(Language.GetItem("h109") + Environment.NewLine + string.Join(Environment.NewLine, problems), Enums.ProblemMessageType.FlatNumerate));
                                }
                                else
                                {
                                    flat.ProblemMessages.Add(new ProblemMessage(Language.GetItem("h109"), Enums.ProblemMessageType.FlatNumerate));
                                }

                                flats.RemoveAt(i);
                            }
                        }

                        // A level with no numberable flats leaves initNumber unchanged, so the
                        // next level continues from the same value.
                        if (!flats.Any())
                            continue;

                        var startFlat = GetStartFlat(flats, pickedRooms, housingGroup.Key, sectionGroup.Key);
                        var orderedFlats = OrderFlats(flats, startFlat);
                        // With picked rooms, the direction comes from the entry for this
                        // housing:section pair, which must exist in the dictionary.
                        var direction = pickedRooms.Any()
                            ? pickedRooms[housingGroup.Key + ":" + sectionGroup.Key].Item2
                            : _numberingSettings.NumberingDirection;
                        // The door points in visiting order form a closed polygon; reversing the
                        // list flips its orientation so it matches the requested direction.
                        var isClockwise = IsClockwise(orderedFlats.Select(f => f.EntranceDoor.ZeroPlaneLocationPoint).ToList());
                        if ((direction == Enums.NumberingDirection.Clockwise && !isClockwise) ||
                            (direction == Enums.NumberingDirection.Counterclockwise && isClockwise))
                        {
                            orderedFlats.Reverse();
                        }

                        // For example, "007" gives the counter 7 and the format "{0:000}", so the
                        // first flat here is "007".
                        int lastNumberInt = GetNumber(initNumber, out string format);
                        var startFlatIndex = orderedFlats.IndexOf(startFlat);
                        // Visits the list circularly from the start flat: with 4 flats and
                        // startFlatIndex 2, the modulo yields indices 2, 3, 0, 1.
                        for (int i = startFlatIndex; i < orderedFlats.Count + startFlatIndex; i++)
                        {
                            var flat = orderedFlats[(i + orderedFlats.Count) % orderedFlats.Count];

                            string number = string.Format(format, lastNumberInt);
                            // если включена настройка нумерации с помощью параметра
                            if (_numberingSettings.ParameterToNumber
                                && !string.IsNullOrEmpty(_numberingSettings.ParameterToNumberName))
                            {
                                // The parameter prefix is used only when every room of the flat
                                // reports the same non-empty value: rooms "A", "A" with delimiter
                                // "-" give "A-5", while "A", "B" give no prefix.
                                string delimiter = _numberingSettings.Delimiter;
                                string prefixByParameter = string.Empty;
                                var values = flat.GetRooms()
                                    .Select(r => r.SourceRoom.GetParameterValueString(_numberingSettings.ParameterToNumberName)).ToList();
                                if (values.Distinct().Count() == 1)
                                    prefixByParameter = values.FirstOrDefault();
                                if (!string.IsNullOrEmpty(prefixByParameter))
                                    number = prefixByParameter + delimiter + number;
                            }

                            // Prefixes are added innermost first, so housing ends up outermost,
                            // e.g. "H1-S2-A-005".
                            if (_numberingSettings.SectionToNumber)
                            {
                                string section = sectionGroup.Key;
                                if (!string.IsNullOrEmpty(section))
                                    number = section + _numberingSettings.Delimiter + number;
                            }

                            if (_numberingSettings.HousingToNumber)
                            {
                                string housing = housingGroup.Key;
                                if (!string.IsNullOrEmpty(housing))
                                    number = housing + _numberingSettings.Delimiter + number;
                            }

                            flat.Number = number;
                            lastNumberInt++;
                        }

                        // For example, format "{0:000}" and counter 12 give "012", which GetNumber
                        // parses back to 12 with the same padding; 1000 gives "1000", which widens
                        // the padding for later levels.
                        initNumber = string.Format(format, lastNumberInt);
                    }
                }
            }
        }

        /// <summary>
        /// Curve-based numbering: flats are grouped only by level, and section and housing prefixes
        /// are read straight from room parameters rather than from group keys.
        /// </summary>
        public void Numerate(IReadOnlyCollection<Flat> allFlats, Curve curve)
        {
            if (!allFlats.Any())
                return;
            var initNumber = InitNumber;
            List<CurveIntersectionPoint> intersectionPoints = null;
            var levelGroups = allFlats.GroupBy(f => f.Level.Elevation).OrderBy(g => g.Key);
            foreach (var levelGroup in levelGroups)
            {
                if (_numberingSettings.ResetNumberForEachLevel)
                    initNumber = InitNumber;
                // Maps a flat Id to the normalized curve parameter of the first intersection found
                // with that flat.
                var distances = new Dictionary<int, double>();
                // Horizontal plane through the origin; the curve is projected onto it so it can be
                // intersected with the rooms' zero-plane boundary curves.
                Plane helpPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

                var projectedCurve = GetProjectedCurve(curve, helpPlane);
                // Flats the curve never crosses get no entry in distances and so receive no
                // number.
                foreach (var flat in levelGroup)
                {
                    if (distances.ContainsKey(flat.Id))
                        continue;
                    bool wasIntersection = false;
                    // The search stops at the first boundary curve the projected curve hits, and
                    // only the first intersection point of that hit is kept.
                    foreach (var room in flat.GetRooms())
                    {
                        if (wasIntersection)
                            break;
                        foreach (var zeroPlaneBoundaryCurve in room.HelpZeroPlaneBoundaryCurves)
                        {
                            if (projectedCurve.IsIntersectCurve(zeroPlaneBoundaryCurve, out intersectionPoints)
                                && intersectionPoints.Any())
                            {
                                foreach (var intersectionPoint in intersectionPoints)
                                {
                                    // Первое пересечение
                                    if (distances.ContainsKey(flat.Id))
                                        continue;
                                    // The normalized parameter runs from 0 at the curve start to 1
                                    // at its end, so sorting by it orders flats along the
                                    // direction the curve was drawn.
                                    distances.Add(flat.Id, projectedCurve.ComputeNormalizedParameter(intersectionPoint.FirstParameter));
                                }

                                wasIntersection = true;
                                break;
                            }
                        }
                    }
                }

                // Flats are numbered in ascending order of their position along the curve.
                int number = GetNumber(initNumber, out string format);
                foreach (var keyValuePair in distances.OrderBy(p => p.Value))
                {
                    // The flat is looked up again by Id inside this level group.
                    var flat = levelGroup.First(f => f.Id == keyValuePair.Key);
                    string lastNumberStr = string.Format(format, number);
                    string fash = lastNumberStr;
                    // если включена настройка нумерации с помощью параметра
                    if (_numberingSettings.ParameterToNumber
                        && !string.IsNullOrEmpty(_numberingSettings.ParameterToNumberName))
                    {
                        string delimiter = _numberingSettings.Delimiter;
                        string prefixByParameter = string.Empty;
                        var values = flat.GetRooms()
                            .Select(r => r.SourceRoom.GetParameterValueString(_numberingSettings.ParameterToNumberName)).ToList();
                        if (values.Distinct().Count() == 1)
                            prefixByParameter = values.FirstOrDefault();
                        if (!string.IsNullOrEmpty(prefixByParameter))
                            fash = prefixByParameter + delimiter + fash;
                    }

                    if (_numberingSettings.SectionToNumber)
                    {
                        // This overload depends only on a parameter name being set, not on whether
                        // section grouping is enabled.
                        string section = GetGroupParameterValue(flat, _numberingSettings.SectionParameterName);
                        if (!string.IsNullOrEmpty(section))
                            fash = section + _numberingSettings.Delimiter + fash;
                    }

                    if (_numberingSettings.HousingToNumber)
                    {
                        string housing = GetGroupParameterValue(flat, _numberingSettings.HousingParameterName);
                        if (!string.IsNullOrEmpty(housing))
                            fash = housing + _numberingSettings.Delimiter + fash;
                    }

                    flat.Number = fash;
                    number++;
                }

                // Carries the next counter value, with the same padding, into the next level.
                initNumber = string.Format(format, number);
            }
        }

        /// <summary>
        /// Builds four candidate orders from the same start flat, one for each combination of the
        /// two flags, each on its own copy because the inner method empties the list it gets. It
        /// keeps the order with the fewest path crossings; on a tie OrderBy is stable, so the
        /// earliest candidate wins.
        /// </summary>
        private List<Flat> OrderFlats(List<Flat> flats, Flat startFlat)
        {
            var orders = new List<Tuple<int, List<Flat>>>();

            var orders0 = OrderFlats(flats.ToList(), startFlat, true, false);
            orders.Add(new Tuple<int, List<Flat>>(GetPathIntersectionCount(orders0), orders0));
            var orders1 = OrderFlats(flats.ToList(), startFlat, true, true);
            orders.Add(new Tuple<int, List<Flat>>(GetPathIntersectionCount(orders1), orders1));
            var orders2 = OrderFlats(flats.ToList(), startFlat, false, true);
            orders.Add(new Tuple<int, List<Flat>>(GetPathIntersectionCount(orders2), orders2));
            var orders3 = OrderFlats(flats.ToList(), startFlat, false, false);
            orders.Add(new Tuple<int, List<Flat>>(GetPathIntersectionCount(orders3), orders3));

            return orders.OrderBy(t => t.Item1).First().Item2;
        }

        /// <summary>
        /// Greedy walk: appends the current start flat, removes it, scores every remaining flat,
        /// and makes the top scorer the next start flat. It changes MatchLevel and
        /// DistanceToStartFlat on the flats and empties the list passed in.
        /// </summary>
        private List<Flat> OrderFlats(List<Flat> flats, Flat startFlat, bool sortByZero, bool matchByDistanceToFirstStartFlat)
        {
            var firstStartFlat = startFlat;
            var ordered = new List<Flat>();
            while (flats.Any())
            {
                ordered.Add(startFlat);
                flats.Remove(startFlat);
                if (!flats.Any())
                    break;

                // Scores are reset on each step because MatchLevel only accumulates.
                flats.ForEach(f => f.MatchLevel = 0);

                flats.ForEach(f => f.DistanceToStartFlat = GetMinDistanceBetween(startFlat, f));
                // Nearness rank weighs most: with 3 flats left, the nearest gets 300, the next 200
                // and the farthest 100, even when their distances are equal.
                int matchChange = flats.Count * 100;
                foreach (var flat in flats.OrderBy(f => f.DistanceToStartFlat))
                {
                    flat.MatchLevel += matchChange;
                    matchChange = matchChange - 100;
                }

                // выполняем сортировку по углу между относительно входной двери стартовой квартиры
                var startPointX = startFlat.EntranceDoor.ZeroPlaneLocationPoint.X;
                var startPointY = startFlat.EntranceDoor.ZeroPlaneLocationPoint.Y;
                // The angle is taken from the coordinate origin when sortByZero is set, otherwise
                // around the current start flat's door; the smallest Atan2 angle (range -π to π)
                // gets the largest 10-step bonus.
                var sortedFlats = sortByZero
                    ? flats.OrderBy(f => Math.Atan2(f.EntranceDoor.ZeroPlaneLocationPoint.Y, f.EntranceDoor.ZeroPlaneLocationPoint.X)).ToList()
                    : flats.OrderBy(f => Math.Atan2(f.EntranceDoor.ZeroPlaneLocationPoint.Y - startPointY, f.EntranceDoor.ZeroPlaneLocationPoint.X - startPointX)).ToList();

                matchChange = flats.Count * 10;
                foreach (var flat in sortedFlats)
                {
                    flat.MatchLevel += matchChange;
                    matchChange = matchChange - 10;
                }

                // From the second step on, flats farther from the very first flat score higher, in
                // steps of 5.
                if (matchByDistanceToFirstStartFlat && firstStartFlat != startFlat)
                {
                    matchChange = flats.Count * 5;
                    foreach (var flat in flats.OrderByDescending(f => GetMinDistanceBetween(f, firstStartFlat)))
                    {
                        flat.MatchLevel += matchChange;
                        matchChange = matchChange - 5;
                    }
                }

                // The three door-direction tests cover every dot product, so each flat gets
                // exactly one bonus: +6 when positive, +3 when zero after snapping, +1 when
                // negative.
                foreach (var flat in flats)
                {
                    if (IsCoDirected(startFlat, flat))
                        flat.MatchLevel += 6;
                    else if (IsPerpendicular(startFlat, flat))
                        flat.MatchLevel += 3;
                    else if (IsOpposite(startFlat, flat))
                        flat.MatchLevel += 1;
                }

                // Ties among top scorers go to the flat nearest the current start flat, or with
                // the flag to the one farthest from the first start flat.
                var matchLevel = flats.Select(f => f.MatchLevel).Max();
                var perfectlyMatching = flats.Where(f => f.MatchLevel == matchLevel).ToList();

                startFlat = matchByDistanceToFirstStartFlat
                    ? perfectlyMatching.OrderByDescending(f => GetMinDistanceBetween(f, firstStartFlat)).First()
                    : perfectlyMatching.OrderBy(f => f.DistanceToStartFlat).First();
            }

            return ordered;
        }

        /// <summary>
        /// Point mode returns the flat owning the room whose location is horizontally nearest to
        /// the picked point for this housing:section. Corner modes put a help point a million
        /// internal units diagonally away from the first room of the first flat and return the flat
        /// whose nearest room is closest to it.
        /// </summary>
        private Flat GetStartFlat(IList<Flat> flats, IDictionary<string, Tuple<XYZ, Enums.NumberingDirection>> pickedRooms, string housing, string section)
        {
            switch (_numberingSettings.NumberingStart)
            {
                case Enums.NumberingStart.Point:
                    {
                        var point = pickedRooms[housing + ":" + section].Item1;
                        point = new XYZ(point.X, point.Y, 0);
                        double? min = null;
                        Flat nearestFlat = null;
                        foreach (var flat in flats)
                        {
                            foreach (var room in flat.GetRooms())
                            {
                                var roomLocation = new XYZ(room.Location.Point.X, room.Location.Point.Y, 0);
                                var distance = roomLocation.DistanceTo(point);
                                if (min == null || distance < min)
                                {
                                    nearestFlat = flat;
                                    min = distance;
                                }
                            }
                        }

                        return nearestFlat;
                    }

                case Enums.NumberingStart.BottomLeftCorner:
                    {
                        var helpPoint = new XYZ(flats.First().GetRooms().First().Location.Point.X - 1000000, flats.First().GetRooms().First().Location.Point.Y - 1000000, 0);
                        return flats.OrderBy(f => GetMinDistance(f, helpPoint)).First();
                    }

                case Enums.NumberingStart.BottomRightCorner:
                    {
                        var helpPoint = new XYZ(flats.First().GetRooms().First().Location.Point.X + 1000000, flats.First().GetRooms().First().Location.Point.Y - 1000000, 0);
                        return flats.OrderBy(f => GetMinDistance(f, helpPoint)).First();
                    }

                case Enums.NumberingStart.TopLeftCorner:
                    {
                        var helpPoint = new XYZ(flats.First().GetRooms().First().Location.Point.X - 1000000, flats.First().GetRooms().First().Location.Point.Y + 1000000, 0);
                        return flats.OrderBy(f => GetMinDistance(f, helpPoint)).First();
                    }

                case Enums.NumberingStart.TopRightCorner:
                    {
                        var helpPoint = new XYZ(flats.First().GetRooms().First().Location.Point.X + 1000000, flats.First().GetRooms().First().Location.Point.Y + 1000000, 0);
                        return flats.OrderBy(f => GetMinDistance(f, helpPoint)).First();
                    }

                default:
                    // Any NumberingStart value not handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A disabled group returns an empty string, so all flats share one group key; the value is
        /// read from the flat's first room only.
        /// </summary>
        private string GetGroupParameterValue(Flat flat, NumerateGroupParameter numerateGroupParameter, string parameterName)
        {
            if (!numerateGroupParameter.IsEnabled)
                return string.Empty;
            var room = flat.GetRooms().First();
            return room.SourceRoom.GetParameterValueString(parameterName);
        }

        /// <summary>
        /// Used by curve numbering, where group enable flags play no part.
        /// </summary>
        private string GetGroupParameterValue(Flat flat, string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                return string.Empty;
            var room = flat.GetRooms().First();
            return room.SourceRoom.GetParameterValueString(parameterName);
        }

        /// <summary>
        /// Возвращает входную дверь
        /// </summary>
        private EntranceDoor GetEntranceDoor(Flat flat, DoorsAndWindowsStorage doorsAndWindowsStorage, out List<string> problems)
        {
            // If any room lacks zero-plane boundary curves, no door is searched and the rooms'
            // problem messages, tagged with room Ids, are returned through problems.
            problems = new List<string>();
            var openings = new HashSet<OpeningWrapper>();
            var rooms = flat.GetRooms();
            foreach (var room in rooms)
            {
                if (room.HelpZeroPlaneBoundaryCurves == null)
                    problems.AddRange(room.ProblemMessages.Select(m => $"{m} [{room.Id}]"));
            }

            if (problems.Any())
                return null;

            // Length of the test rays: 100,000 mm converted to feet.
            double helpSegmentLength = NumericExtensions.MmToFt(100000);
            foreach (var room in rooms)
            {
                foreach (var opening in room.GetBoundaryOpenings(doorsAndWindowsStorage).Where(o => o.IsDoor))
                {
                    openings.Add(opening);
                }
            }

            foreach (var opening in openings)
            {
                // Counts how many of this flat's rooms the door touches; a door touching exactly
                // one room is taken as leading out of the flat, and the first such door is
                // returned.
                int shareControl = 0;
                foreach (var room in rooms)
                {
                    if (room.IsIntersect(opening))
                        shareControl++;
                }

                if (shareControl == 1)
                {
                    var facingOrientation = opening.FacingOrientation;
                    var locationPoint = new XYZ(opening.LocationPoint.X, opening.LocationPoint.Y, 0);
                    // Casts a ray each way along the facing orientation; the side crossing fewer
                    // of the flat's boundary curves becomes the out direction. For example, 1
                    // crossing forward and 3 backward keeps facingOrientation; equal counts give
                    // the negated vector.
                    var firstLine = Line.CreateBound(locationPoint, locationPoint + facingOrientation * helpSegmentLength);
                    var intersectionCountFirstLine = rooms.SelectMany(r => r.HelpZeroPlaneBoundaryCurves.ToList()).Count(curve => curve.IsIntersectCurve(firstLine));
                    var lastLine = Line.CreateBound(locationPoint, locationPoint - facingOrientation * helpSegmentLength);
                    var intersectionCountLastLine = rooms.SelectMany(r => r.HelpZeroPlaneBoundaryCurves.ToList()).Count(curve => curve.IsIntersectCurve(lastLine));
                    return new EntranceDoor(
                        opening,
                        intersectionCountFirstLine < intersectionCountLastLine
                            ? facingOrientation
                            : facingOrientation.Negate());
                }
            }

            return null;
        }

        private bool IsOpposite(Flat flat1, Flat flat2)
        {
            var dotProductEntranceDoorOutDirection = DotProductEntranceDoorOutDirection(flat1, flat2);
            return dotProductEntranceDoorOutDirection < 0;
        }

        private bool IsCoDirected(Flat flat1, Flat flat2)
        {
            var dotProductEntranceDoorOutDirection = DotProductEntranceDoorOutDirection(flat1, flat2);
            return dotProductEntranceDoorOutDirection > 0;
        }

        private bool IsPerpendicular(Flat flat1, Flat flat2)
        {
            var dotProductEntranceDoorOutDirection = DotProductEntranceDoorOutDirection(flat1, flat2);
            return dotProductEntranceDoorOutDirection == 0;
        }

        /// <summary>
        /// Dot products within 0.0001 of zero are snapped to exactly 0, so IsPerpendicular can use
        /// equality.
        /// </summary>
        private double DotProductEntranceDoorOutDirection(Flat flat1, Flat flat2)
        {
            var dotProduct = flat1.EntranceDoor.OutDirection.DotProduct(flat2.EntranceDoor.OutDirection);
            if (Math.Abs(dotProduct) <= 0.0001)
                dotProduct = 0;
            return dotProduct;
        }

        /// <summary>
        /// Shoelace-style sum over the closed polygon, positive for clockwise order. For the square
        /// (0,0), (0,1), (1,1), (1,0) the edge terms are 0, 2, 0, 0, so the sum is 2 and the result
        /// is true. Fewer than two distinct points give 0, which counts as not clockwise.
        /// </summary>
        private bool IsClockwise(IList<XYZ> vertices)
        {
            double sum = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                var v1 = vertices[i];
                var v2 = vertices[(i + 1) % vertices.Count];
                sum += (v2.X - v1.X) * (v2.Y + v1.Y);
            }

            return sum > 0;
        }

        /// <summary>
        /// Minimum distance from room(s) to specified XYZ point
        /// </summary>
        private double GetMinDistance(Flat flat, XYZ zeroPlanePoint)
        {
            // Horizontal distance to each room location; a flat with no rooms yields NaN.
            double? min = null;
            foreach (var room in flat.GetRooms())
            {
                var roomLocation = new XYZ(room.Location.Point.X, room.Location.Point.Y, 0);
                var distance = zeroPlanePoint.DistanceTo(roomLocation);
                if ((min == null || distance < min))
                    min = distance;
            }

            return min ?? double.NaN;
        }

        /// <summary>
        /// Estimates the gap between two flats. For each pair of rooms with solids, it draws a line
        /// between their locations at centroid height, keeps the first piece outside the first room
        /// that reaches the second solid, and clips that piece by the second solid. The first
        /// outside segment's length is the gap. An empty clip without an exception returns 0 at
        /// once, failed ray casts skip the pair, and no measured pair gives NaN.
        /// </summary>
        private double GetMinDistanceBetween(Flat flat1, Flat flat2)
        {
            double? min = null;
            foreach (var room in flat1.GetRooms())
            {
                if (room.ClosedShellSolid == null)
                    continue;

                foreach (var room2 in flat2.GetRooms())
                {
                    if (room2.ClosedShellSolid == null)
                        continue;
                    var roomLocationPoint = new XYZ(room.Location.Point.X, room.Location.Point.Y, room.ClosedShellSolid.ComputeCentroid().Z);
                    var currentTestLine = Line.CreateBound(roomLocationPoint, new XYZ(room2.Location.Point.X, room2.Location.Point.Y, room2.ClosedShellSolid.ComputeCentroid().Z));
                    var outsideLines = GetOutsideLines(room.ClosedShellSolid, currentTestLine);
                    var outsideTestLine = outsideLines.FirstOrDefault(l => l.IsIntersectSolid(room2.ClosedShellSolid));
                    if (outsideTestLine == null)
                        continue;

                    var outsideLine = GetOutsideLine(room2.ClosedShellSolid, outsideTestLine, out bool wasException);
                    if (outsideLine == null && wasException)
                    {
                        // "Error on line processing (ray casting is failed because the line is tangent to the boundary of the volume, or an internal error occurs"
                        continue;
                    }

                    if (outsideLine == null)
                        return 0;

                    if (min == null || outsideLine.Length < min)
                        min = outsideLine.Length;
                }
            }

            return min ?? double.NaN;
        }

        /// <summary>
        /// Any exception from the intersection is swallowed and yields an empty list.
        /// </summary>
        private List<Line> GetOutsideLines(Solid roomSolid, Line line)
        {
            var lines = new List<Line>();
            try
            {
                var intersection = roomSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside });
                if (intersection != null && intersection.SegmentCount > 0)
                {
                    for (int i = 0; i < intersection.SegmentCount; i++)
                    {
                        if (intersection.GetCurveSegment(i) is Line l)
                            lines.Add(l);
                    }
                }
            }
            catch
            {
            }

            return lines;
        }

        /// <summary>
        /// wasException tells a failed intersection apart from an empty result;
        /// GetMinDistanceBetween treats the two cases differently.
        /// </summary>
        private Line GetOutsideLine(Solid roomSolid, Line line, out bool wasException)
        {
            try
            {
                wasException = false;
                var intersection = roomSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside });
                if (intersection != null && intersection.SegmentCount > 0)
                    return intersection.GetCurveSegment(0) as Line;
                return null;
            }
            catch
            {
                wasException = true;
                return null;
            }
        }

        /// <summary>
        /// Treats the door points in visiting order as a closed polygon, adding the edge from the
        /// last door back to the first, and counts the edges that cross away from their endpoints.
        /// Each crossing is counted twice, once for (j,k) and once for (k,j), which does not change
        /// the comparison in OrderFlats. Fewer than 3 flats return 0.
        /// </summary>
        private int GetPathIntersectionCount(IList<Flat> flats)
        {
            int i = 0;
            List<CurveIntersectionPoint> points = null;
            if (flats.Count < 3)
                return i;
            List<Line> lines = new List<Line>();
            for (int j = 1; j < flats.Count; j++)
            {
                var p1 = flats[j - 1].EntranceDoor.ZeroPlaneLocationPoint;
                var p2 = flats[j].EntranceDoor.ZeroPlaneLocationPoint;
                // Two consecutive doors closer than 0.0001 cannot form a line, so the user is told
                // which flats collide.
                if (p1.DistanceTo(p2) < 0.0001)
                    throw new UserException($"Zero distance between entrance doors of two flats: {flats[j - 1].Id} and {flats[j].Id}", true, false);

                lines.Add(Line.CreateBound(p1, p2));
                if (j == flats.Count - 1)
                {
                    p1 = flats[0].EntranceDoor.ZeroPlaneLocationPoint;
                    p2 = flats[j].EntranceDoor.ZeroPlaneLocationPoint;
                    if (p1.DistanceTo(p2) < 0.0001)
                        throw new UserException($"Zero distance between entrance doors of two flats: {flats[0].Id} and {flats[j].Id}", true, false);

                    lines.Add(Line.CreateBound(p1, p2));
                }
            }

            for (int j = 0; j < lines.Count; j++)
            {
                for (int k = 0; k < lines.Count; k++)
                {
                    if (j == k)
                        continue;
                    var line0 = lines[j];
                    var line1 = lines[k];
                    if (line0.IsIntersectCurve(line1, out points) && points.Any())
                    {
                        var point = points.First().Point;
                        // Only the first intersection point is checked; adjacent edges meet at a
                        // shared door point, which is an endpoint and therefore not counted.
                        if (!line0.IsEndPoint(point, 1e-09) && !line1.IsEndPoint(point, 1e-09))
                            i++;
                    }
                }
            }

            return i;
        }

        /// <summary>
        /// Empty or unparsable text falls back to 1 with a one-digit format; for example, "A1"
        /// gives 1 and "{0:0}".
        /// </summary>
        private int GetNumber(string initNumber, out string format)
        {
            if (string.IsNullOrWhiteSpace(initNumber) || !int.TryParse(initNumber, out var number))
            {
                initNumber = DefaultInitNumber;
                number = 1;
            }

            // The padding width is the length of the input text: "0012" gives 12 and "{0:0000}",
            // which formats back to "0012".
            format = "{0:" + new string('0', initNumber.Length) + "}";
            return number;
        }
    }
}
