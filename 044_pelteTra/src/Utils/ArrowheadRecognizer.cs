/*
 * Recognizes arrow markers drawn around a leader's first vertex and turns them into an arrow block
 * name, size and insertion point. When IsArrowheadSearched is on, the constructor caches candidate
 * arrowhead entities with their extents, plus straight two-point ticks. CollectTaperTips then
 * records narrow ends of tapered polyline segments, and FindBarbs picks short barb segments.
 * MarkArrowNodes and SetLineArrow read these caches, so the collection calls must come first.
 * SetLineArrow keeps a set of entities it has already handed out, which is shared across leaders.
 */
namespace pelteTra.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Model;

    /// <summary>
    /// Helper for detecting arrowheads, barbs and taper tips
    /// </summary>
    public class ArrowheadRecognizer
    {
        /// <summary>
        /// Most public methods check IsArrowheadSearched and do nothing or return an empty or null
        /// result when it is off.
        /// </summary>
        private readonly UserSettings _settings;

        /// <summary>
        /// Extents are read once here, so later proximity tests don't query the entity again.
        /// </summary>
        private readonly List<(Entity Arrowhead, Extents3d Extents)> _arrowheads = new List<(Entity, Extents3d)>();

        /// <summary>
        /// Holds every Line and every open, straight, two-vertex polyline in the selection, with
        /// its endpoints.
        /// </summary>
        private readonly List<(Entity Tick, Point3d Start, Point3d End)> _ticks =
            new List<(Entity, Point3d, Point3d)>();

        /// <summary>
        /// Maps a taper's narrow-end node to that segment's length. A key marks the node as an
        /// arrow node, and the value becomes the arrow size in DetectArrow.
        /// </summary>
        private readonly Dictionary<Node, double> _taperLengthByTip = new Dictionary<Node, double>();
        /// <summary>
        /// SetLineArrow excludes any entity found here, so the first leader to claim an arrowhead
        /// keeps it.
        /// </summary>
        private readonly HashSet<Entity> _usedArrowheads = new HashSet<Entity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowheadRecognizer"/> class.
        /// </summary>
        /// <param name="settings">User settings</param>
        /// <param name="entities">Selected entities</param>
        public ArrowheadRecognizer(UserSettings settings, IList<Entity> entities)
        {
            _settings = settings;
            // With the setting off, both lists stay empty and nothing is collected.
            if (_settings.IsArrowheadSearched)
            {
                CollectArrowheads(entities);
                CollectTicks(entities);
            }
        }

        private void CollectArrowheads(IList<Entity> entities)
        {
            // Arcs are listed once so that each arc can be tested against every other arc.
            var arcs = entities.OfType<Arc>().ToList();

            foreach (var arrowhead in entities.Where(e => IsArrowheadCandidate(e, arcs)))
            {
                try
                {
                    // Reading GeometricExtents can throw an AutoCAD runtime exception. Such an
                    // entity is skipped and never becomes an arrowhead.
                    _arrowheads.Add((arrowhead, arrowhead.GeometricExtents));
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    // undefined geometric extents
                }
            }
        }

        /// <summary>
        /// An arc counts only if another arc forms an integral junction with it. A polyline counts
        /// only if it is a closed straight figure with 3 or 4 distinct corners. Any other entity
        /// counts if its exact type is in SelectionUtils.ArrowTypes. Arcs and polylines never fall
        /// through to the type test.
        /// </summary>
        private static bool IsArrowheadCandidate(Entity entity, List<Arc> arcs) => entity switch
        {
            Arc arc => arcs.Any(other => other != arc && GetIntegralJunction(arc, other) != null),
            Polyline polyline => GetFigureCorners(polyline) != null,
            _ => SelectionUtils.ArrowTypes.Contains(entity.GetType()),
        };

        /// <summary>
        /// Two arcs join when their radii ratio is at most 1.5 and some pair of their endpoints
        /// lies within half the smaller radius in 2D. For example, radii 2 and 2.5 give a ratio of
        /// 1.25 and a limit of 1.0, so endpoints 0.6 apart return their midpoint. Radii 2 and 3.5
        /// give 1.75 and are rejected.
        /// </summary>
        private static Point3d? GetIntegralJunction(Arc first, Arc second)
        {
            var minRadius = Math.Min(first.Radius, second.Radius);
            if (Math.Max(first.Radius, second.Radius) / minRadius > 1.5)
            {
                return null;
            }

            var maxDistance = 0.5 * minRadius;
            // Endpoint pairs are tried in a fixed order: first's start, then first's end, each
            // against second's start and then second's end. The first pair within reach decides
            // the junction.
            foreach (var startPoint in new[] { first.StartPoint, first.EndPoint })
            {
                foreach (var endPoint in new[] { second.StartPoint, second.EndPoint })
                {
                    if (GeometryUtils.Distance2D(startPoint, endPoint) <= maxDistance)
                    {
                        return startPoint + ((endPoint - startPoint) / 2);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the distinct corners of a closed, all-straight polyline when there are 3 or 4 of
        /// them, otherwise null.
        /// </summary>
        private static List<Point3d> GetFigureCorners(Polyline polyline)
        {
            var numberOfVertices = polyline.NumberOfVertices;
            // A polyline not flagged as closed still counts as closed when it has more than 3
            // vertices and its last vertex repeats the first.
            var isClosed = polyline.Closed || (numberOfVertices > 3 && polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(numberOfVertices - 1)));
            if (!isClosed)
            {
                return null;
            }

            var corners = new List<Point3d>();
            for (var i = 0; i < numberOfVertices; i++)
            {
                // Any nonzero bulge means an arc segment, so the shape is not a plain triangle or
                // box.
                if (Math.Abs(polyline.GetBulgeAt(i)) > 1e-9)
                {
                    // is not flat
                    return null;
                }

                var corner = polyline.GetPoint3dAt(i);
                // Coincident vertices are kept once, using IsEqualTo with its default tolerance. A
                // repeated closing vertex therefore does not add a corner.
                if (corners.All(c => !c.IsEqualTo(corner)))
                {
                    corners.Add(corner);
                }
            }

            // A closed rectangle yields 4 corners, while a closed pentagon yields 5 and is
            // rejected.
            return corners.Count is 3 or 4 ? corners : null;
        }

        private void CollectTicks(IList<Entity> entities)
        {
            foreach (var entity in entities)
            {
                if (entity is Line line)
                {
                    _ticks.Add((line, line.StartPoint, line.EndPoint));
                }
                else if (entity is Polyline polyline && !polyline.Closed && polyline.NumberOfVertices == 2 && polyline.GetSegmentType(0) == SegmentType.Line)
                {
                    // Only open, two-vertex polylines with a straight segment are ticks. Closed or
                    // longer polylines are left to the arrowhead path.
                    _ticks.Add((polyline, polyline.GetPoint3dAt(0), polyline.GetPoint3dAt(1)));
                }
            }
        }

        /// <summary>
        /// Separates start and end node by detected arrow in case when nodes are arrow twins
        /// </summary>
        /// <param name="nodeIndex">Geometry node index</param>
        /// <param name="startNode">Start node</param>
        /// <param name="endNode">End node</param>
        /// <param name="start">Start point</param>
        /// <param name="end">End point</param>
        /// <returns>Separated start and end node</returns>
        public (Node Start, Node End) SeparateBarbEnds(NodeIndex nodeIndex, Node startNode, Node endNode, Point3d start, Point3d end)
        {
            // Finds the first segment already joining these two nodes. There is none when both
            // ends collapsed onto the same node.
            var existedSegment = startNode == endNode
                ? null
                : startNode.Segments.FirstOrDefault(s => s.GetOtherNode(startNode) == endNode);

            // A twin is a short segment between the same two nodes as the new start–end pair but
            // running in a clearly different direction.
            if (_settings.IsArrowheadSearched
                && existedSegment != null
                && IsBarbTwin(existedSegment, start, end, startNode.NearestTextHeight))
            {
                // existedBarbPoint is the existing segment's point at startNode, and newBarbPoint
                // is its point at endNode.
                var existedBarbPoint = existedSegment.StartNode == startNode
                    ? existedSegment.StartPoint
                    : existedSegment.EndPoint;
                var newBarbPoint = existedSegment.StartNode == endNode
                    ? existedSegment.StartPoint
                    : existedSegment.EndPoint;

                // The new endpoint that lies farther from the existing point at its node gets a
                // fresh node from nodeIndex.Create, and the other keeps the shared node. For
                // example, if start is 0.3 away and end is 0.1 away, start is split off.
                return start.DistanceTo(existedBarbPoint) > end.DistanceTo(newBarbPoint)
                    ? (nodeIndex.Create(start), endNode)
                    : (startNode, nodeIndex.Create(end));
            }

            return (startNode, endNode);
        }

        /// <summary>
        /// Both the existing and new segments must be no longer than 1.5 times the text height.
        /// Their undirected angle must also exceed five degrees. With height 2, both must be at
        /// most 3 long.
        /// </summary>
        private static bool IsBarbTwin(Segment twin, Point3d start, Point3d end, double height)
        {
            var maxLength = 1.5 * height;
            var newAngle = (end - start).GetAngleTo(twin.EndPoint - twin.StartPoint);
            // GetAngleTo gives a value from 0 to π. Folding it with π minus the angle ignores
            // which way each segment runs.
            var minAngle = Math.Min(newAngle, Math.PI - newAngle);
            return twin.Length <= maxLength
                   && GeometryUtils.Distance2D(start, end) <= maxLength
                   && minAngle > 0.08726646259971647; // five degrees
        }

        /// <summary>
        /// Collects taper tips from polyline
        /// </summary>
        /// <param name="polyline">Closed polyline</param>
        /// <param name="nodeIndex">Nodes index</param>
        public void CollectTaperTips(Polyline polyline, NodeIndex nodeIndex)
        {
            if (!_settings.IsArrowheadSearched)
            {
                return;
            }

            // Visits segments from vertex 0 to the second-to-last vertex, so the segment from the
            // last vertex back to the first is not examined.
            for (var segmentIndex = 0; segmentIndex < polyline.NumberOfVertices - 1; segmentIndex++)
            {
                if (polyline.GetSegmentType(segmentIndex) != SegmentType.Line)
                {
                    continue;
                }

                var startWidth = polyline.GetStartWidthAt(segmentIndex);
                var endWidth = polyline.GetEndWidthAt(segmentIndex);
                // Segments of constant width within 1e-6 are not tapers.
                if (Math.Abs(startWidth - endWidth) <= 1e-6)
                {
                    continue;
                }

                var start = polyline.GetPoint3dAt(segmentIndex);
                var end = polyline.GetPoint3dAt(segmentIndex + 1);
                // The tip is the narrower end. Widths 0 at the start and 1 at the end put the tip
                // at the start point.
                var tip = startWidth < endWidth ? start : end;
                // GetOrCreate lets several tapers share a tip node. A later segment with the same
                // tip overwrites the stored length.
                _taperLengthByTip[nodeIndex.GetOrCreate(tip)] = start.DistanceTo(end);
            }
        }

        /// <summary>
        /// Find barbs
        /// </summary>
        /// <param name="segments">All segments</param>
        /// <returns>Barbs</returns>
        public List<Segment> FindBarbs(List<Segment> segments)
        {
            return _settings.IsArrowheadSearched ? segments.Where(IsBarb).ToList() : new List<Segment>();
        }

        /// <summary>
        /// A barb is no longer than 1.5 times the start node's text height and joins a leaf node to
        /// a node with at least 3 segments. An example is one of two barbs meeting a leader line at
        /// its tip.
        /// </summary>
        private static bool IsBarb(Segment segment)
        {
            if (segment.Length > 1.5 * segment.StartNode.NearestTextHeight)
            {
                return false;
            }

            var startDegree = segment.StartNode.Segments.Count;
            var endDegree = segment.EndNode.Segments.Count;
            return (startDegree == 1 && endDegree >= 3) || (endDegree == 1 && startDegree >= 3);
        }

        /// <summary>
        /// Gets barb base node
        /// </summary>
        /// <param name="barb">Barb segment</param>
        /// <returns>Node with connections which is considered the barb base</returns>
        public static Node GetBarbBaseNode(Segment barb)
        {
            // Picks the start node whenever it has any segments, otherwise the end node.
            return barb.StartNode.Segments.Count > 0 ? barb.StartNode : barb.EndNode;
        }

        /// <summary>
        /// Marks all arrow nodes at segment groups
        /// </summary>
        /// <param name="segmentGroups">Nodes for marking</param>
        public void MarkArrowNodes(List<SegmentGroup> segmentGroups)
        {
            foreach (var segmentGroup in segmentGroups)
            {
                foreach (var node in segmentGroup.Nodes)
                {
                    if (HasArrowhead(node))
                    {
                        segmentGroup.ArrowNodes.Add(node);
                    }
                }
            }
        }

        private bool HasArrowhead(Node node)
        {
            // A node is an arrow node if it is a taper tip, lies near a cached arrowhead, or has a
            // matching tick.
            return _taperLengthByTip.ContainsKey(node)
                   || _arrowheads.Any(a => IsArrowheadAt(node.Point, a.Extents, node.NearestTextHeight))
                   || HasTick(node);
        }

        private bool HasTick(Node node)
        {
            // Ticks are only checked at leaf nodes, where the single segment gives the leader
            // direction.
            if (node.Segments.Count != 1)
            {
                return false;
            }

            // The direction points from the node toward its only neighbour.
            var direction = node.Segments[0].GetOtherNode(node).Point - node.Point;
            return GetTicksAt(node.Point, direction, node.NearestTextHeight).Any();
        }

        private IEnumerable<Entity> GetTicksAt(Point3d point, Vector3d direction, double height) =>
            _ticks.Where(t => IsTickAt(point, direction, t.Start, t.End, height))
                .Select(t => t.Tick);

        /// <summary>
        /// The tick's midpoint must lie within half the height of the point. Its length must be
        /// greater than one height and at most three heights. Its undirected angle to the leader
        /// must be within fifteen degrees of 45. With height 2, that means a length in (2, 6] and a
        /// midpoint within 1.
        /// </summary>
        private static bool IsTickAt(Point3d point, Vector3d direction, Point3d start, Point3d end, double height)
        {
            var tolerance = 0.5 * height;
            var length = GeometryUtils.Distance2D(start, end);
            var b = start + ((end - start) / 2);
            if (GeometryUtils.Distance2D(b, point) > tolerance
                || length <= 2 * tolerance
                || length > 3 * height)
            {
                return false;
            }

            var angle = (end - start).GetAngleTo(direction);
            var minAngle = Math.Min(angle, Math.PI - angle);
            return Math.Abs(minAngle - (0.25 * Math.PI)) <= 0.2617993877991494; // fifteen degrees
        }

        /// <summary>
        /// The arrowhead's extents diagonal must not exceed three heights. The point must be near
        /// the extents within half a height, as judged by GeometryUtils.IsNearExtents.
        /// </summary>
        private static bool IsArrowheadAt(Point3d point, Extents3d extents, double height)
        {
            var maxSize = GeometryUtils.Distance2D(extents.MinPoint, extents.MaxPoint);
            return maxSize <= 3 * height && GeometryUtils.IsNearExtents(point, extents, 0.5 * height);
        }

        /// <summary>
        /// Sets leader beginning arrow
        /// </summary>
        /// <param name="line">Leader</param>
        /// <param name="tipNode">First leader node</param>
        /// <param name="firstSegment">First leader segment</param>
        /// <param name="segmentGroup">Source segment group</param>
        /// <param name="height">Beginning text height</param>
        public List<Entity> SetLineArrow(
            LeaderLine line,
            Node tipNode,
            Segment firstSegment,
            SegmentGroup segmentGroup,
            double height)
        {
            // Gathers unused arrowheads and ticks at the leader's first vertex, with ticks tested
            // against the direction of the first leader edge.
            var arrowheads = _arrowheads.Where(a => IsArrowheadAt(line.Vertices[0], a.Extents, height))
                .Select(a => a.Arrowhead)
                .Concat(GetTicksAt(line.Vertices[0], line.Vertices[1] - line.Vertices[0], height))
                .Where(e => !_usedArrowheads.Contains(e))
                .ToList();

            // Entities are claimed before the arrow is classified, so they stay claimed even if
            // DetectArrow ignores them.
            _usedArrowheads.UnionWith(arrowheads);

            (line.ArrowBlockName, line.ArrowSize, var shifted) = DetectArrow(arrowheads, tipNode, firstSegment, segmentGroup);
            if (shifted != null)
            {
                // A shifted point moves the leader's first vertex to the arrow's insertion point.
                line.Vertices[0] = shifted.Value;
            }

            return arrowheads;
        }

        private (string BlockName, double? Size, Point3d? Shifted) DetectArrow(
            List<Entity> arrowheads,
            Node tipNode,
            Segment firstSegment,
            SegmentGroup segmentGroup)
        {
            // direction is a unit vector from the tip into the leader along its first segment.
            var isForward = firstSegment.StartNode == tipNode;
            var tip = isForward ? firstSegment.StartPoint : firstSegment.EndPoint;
            var direction = ((isForward ? firstSegment.EndPoint : firstSegment.StartPoint) - tip).GetNormal();

            // Arrow kinds are tested in a fixed order: solid, taper, polyline figure, integral
            // arcs, hatch dot, circles, tick, barbs, then none. The first match wins.
            if (arrowheads.OfType<Solid>().FirstOrDefault() is { } solid)
            {
                return DetectFigureArrow(GetSolidCorners(solid), tip, direction, isFilled: true);
            }

            if (_taperLengthByTip.TryGetValue(tipNode, out var taperLength))
            {
                // A taper returns an empty block name with the taper length as size and no shift.
                return ("", taperLength, null);
            }

            var hatch = arrowheads.OfType<Hatch>().FirstOrDefault();
            // The first polyline that forms a triangle or box supplies the corners. A hatch only
            // decides whether the figure counts as filled.
            var figureCorners = arrowheads.OfType<Polyline>().Select(GetFigureCorners).FirstOrDefault(c => c != null);
            if (figureCorners != null)
            {
                return DetectFigureArrow(figureCorners, tip, direction, isFilled: hatch != null);
            }

            var integralAngle = GetIntegralArcs(arrowheads.OfType<Arc>().ToList());
            if (integralAngle != null)
            {
                (var arc1, var arc2, var point) = integralAngle.Value;
                // The size is the mean of the two radii divided by 0.454, and the arrow is moved
                // to the junction point.
                var outerRadius = (arc1.Radius + arc2.Radius) / 2;
                return ("_INTEGRAL", outerRadius / 0.454, point);
            }

            var circles = arrowheads.OfType<Circle>().ToList();
            if (hatch != null)
            {
                // A hatch gives a dot whose size is the first circle's diameter, or failing that
                // the larger side of the hatch extents. Its center is the circle's center or the
                // middle of the extents.
                var circle = circles.FirstOrDefault();
                var extents = hatch.GeometricExtents;
                var possibleSize = Math.Max(
                    extents.MaxPoint.X - extents.MinPoint.X,
                    extents.MaxPoint.Y - extents.MinPoint.Y);
                var center = circle?.Center ?? extents.MinPoint + ((extents.MaxPoint - extents.MinPoint) / 2);
                return ("_DOT", circle != null ? circle.Radius * 2 : possibleSize, center);
            }

            if (circles.Count > 0)
            {
                return DetectCircleArrow(circles, tip);
            }

            var tick = _ticks.FirstOrDefault(t => arrowheads.Contains(t.Tick));
            if (tick.Tick != null)
            {
                return DetectTickArrow(tick.Tick, tick.Start, tick.End, direction);
            }

            var barbs = segmentGroup.Barbs.Where(b => GetBarbBaseNode(b) == tipNode).ToList();
            if (barbs.Count > 0)
            {
                return DetectBarbArrow(barbs, tipNode, tip, direction);
            }

            // When nothing matches, the result is "_NONE" while searching is on and a null name
            // when it is off.
            return (_settings.IsArrowheadSearched ? "_NONE" : null, null, null);
        }

        /// <summary>
        /// Up to four distinct points of the solid are kept. A solid whose third and fourth points
        /// coincide yields a triangle.
        /// </summary>
        private static List<Point3d> GetSolidCorners(Solid solid)
        {
            var corners = new List<Point3d>();
            for (short i = 0; i < 4; i++)
            {
                var corner = solid.GetPointAt(i);
                if (corners.All(c => !c.IsEqualTo(corner)))
                {
                    corners.Add(corner);
                }
            }

            return corners;
        }

        private static (string BlockName, double? Size, Point3d? Shifted) DetectFigureArrow(
            List<Point3d> corners,
            Point3d tip,
            Vector3d direction,
            bool isFilled)
        {
            // Each corner's signed distance from the tip along the leader direction.
            var projectedCoordinates = corners.Select(c => (c - tip).DotProduct(direction)).ToList();
            // Any corner count other than 3 is treated as a box. Its size is the spread of the
            // projections, and it is placed at the corners' average.
            if (corners.Count != 3)
            {
                var base3d = new Point3d(
                    corners.Average(c => c.X),
                    corners.Average(c => c.Y),
                    corners.Average(c => c.Z));
                var blockName = isFilled ? "_BOXFILLED" : "_BOXBLANK";
                return (blockName, projectedCoordinates.Max() - projectedCoordinates.Min(), base3d);
            }

            var sum = projectedCoordinates.Sum();
            // Each projection minus the mean of the other two. Projections 2, 0, 0 give 2, −1, −1,
            // so corner 0 is the apex and points away from the tip. Projections 0, 2, 2 give −2,
            // 1, 1, so the apex sits at the tip.
            var centered = projectedCoordinates.Select(a => a - ((sum - a) / 2)).ToList();
            // The apex is the corner that stands out most. On a tie, the lower index wins.
            var apexIndex = centered.IndexOf(centered.OrderByDescending(Math.Abs).First());
            var apex = corners[apexIndex];
            var edges = corners.Where((_, i) => i != apexIndex).ToList();
            var barycenter = edges[0] + ((edges[1] - edges[0]) / 2);
            // dimension is the 2D distance from the apex to the midpoint of the opposite edge.
            var dimension = GeometryUtils.Distance2D(apex, barycenter);
            if (centered[apexIndex] > 0)
            {
                // apex is aim
                var blockName = isFilled ? "_DATUMFILLED" : "_DATUMBLANK";
                return (blockName, dimension, barycenter);
            }

            // A filled triangle with its apex toward the tip returns an empty block name and is
            // placed at the apex.
            if (isFilled)
            {
                return ("", dimension, apex);
            }

            // An unfilled triangle is "_CLOSED" when the tip is nearer the apex than the base
            // midpoint, otherwise "_CLOSEDBLANK".
            var closedBlockName = tip.DistanceTo(apex) < tip.DistanceTo(barycenter) ? "_CLOSED" : "_CLOSEDBLANK";
            return (closedBlockName, dimension, apex);
        }

        /// <summary>
        /// Returns the first pair, in list order, that forms an integral junction, or null when
        /// there is none.
        /// </summary>
        private static (Arc First, Arc Second, Point3d Point)? GetIntegralArcs(List<Arc> arcs)
        {
            for (var i = 0; i < arcs.Count; i++)
            {
                for (var j = i + 1; j < arcs.Count; j++)
                {
                    var junction = GetIntegralJunction(arcs[i], arcs[j]);
                    if (junction != null)
                    {
                        return (arcs[i], arcs[j], junction.Value);
                    }
                }
            }

            return null;
        }

        private static (string BlockName, double? Size, Point3d? Shifted) DetectCircleArrow(
            List<Circle> circles,
            Point3d tip)
        {
            var biggest = circles.OrderByDescending(c => c.Radius).First();
            var diameter = biggest.Radius * 2;
            // Two or more circles give "_ORIGIN2", sized by the largest circle's diameter.
            if (circles.Count > 1)
            {
                return ("_ORIGIN2", diameter, biggest.Center);
            }

            // A single circle is "_ORIGIN" when its center lies within half its radius of the tip,
            // otherwise "_DOTBLANK".
            var blockName = GeometryUtils.Distance2D(tip, biggest.Center) < (biggest.Radius / 2)
                ? "_ORIGIN"
                : "_DOTBLANK";
            return (blockName, diameter, biggest.Center);
        }

        private static (string BlockName, double? Size, Point3d? Shifted) DetectTickArrow(
            Entity tick,
            Point3d start,
            Point3d end,
            Vector3d direction)
        {
            // A tick polyline with a positive start width is an architectural tick, and anything
            // else is oblique.
            var blockName = tick is Polyline { } polyline && polyline.GetStartWidthAt(0) > 0
                ? "_ARCHTICK"
                : "_OBLIQUE";
            // Size is the tick's length projected on the leader direction, and the arrow is placed
            // at the tick's midpoint.
            return (blockName, Math.Abs((end - start).DotProduct(direction)), start + ((end - start) / 2));
        }

        private static (string BlockName, double? Size, Point3d? Shifted) DetectBarbArrow(
            List<Segment> barbs,
            Node tipNode,
            Point3d tip,
            Vector3d direction)
        {
            // Vectors run from the tip to each barb's far end.
            var barbVectors = barbs.Select(b => (b.StartNode == tipNode ? b.EndPoint : b.StartPoint) - tip).ToList();
            var barbLengthInDirection = barbVectors.Average(v => v.DotProduct(direction));
            // These are mean angles in radians between the barbs and the leader.
            var barbAngleWithDirection = barbVectors.Average(v => v.GetAngleTo(direction));

            // The threshold is π/6, which is 30 degrees. A mean angle of 40 degrees gives
            // "_OPEN90" with twice the mean projection as size.
            if (barbAngleWithDirection >= 0.5235987755982988)
            {
                // 90 gradus
                return ("_OPEN90", 2 * barbLengthInDirection, null);
            }

            // The threshold π/15 is 12 degrees. A mean of 20 degrees gives "_OPEN30", and 10
            // degrees gives "_OPEN", both sized by the mean projection.
            var blockName = barbAngleWithDirection >= 0.20943951023931953 ? "_OPEN30" : "_OPEN";
            return (blockName, barbLengthInDirection, null);
        }
    }
}
