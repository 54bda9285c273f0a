/*
 * Groups selected AutoCAD texts and straight line work into leader candidates. Texts are merged
 * into text groups by union-find. Straight pieces of open curves become segments joined at shared
 * nodes, and connected segments form segment groups, with arrowhead barbs split off by
 * ArrowheadRecognizer. For each text group near a segment group, a match through a shelf is tried
 * first, then a match by the closest landing node. Candidates are accepted greedily so that no
 * text group or segment group is used twice, and each accepted one becomes a RecognizedLeader.
 * _segmentCountByEntity is filled while segments are built and read while leaders are created, so
 * that order within Recognize must stay.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using pelteTra.Enums;
using pelteTra.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelteTra.Utils
{
    /// <summary>
    /// Разбор выделенных примитивов на группы "текст + линии-выноски"
    /// </summary>
    public class LeaderRecognizer
    {
        /// <summary>
        /// Tolerance compared against angle differences of text rotations and segment angles, in
        /// the same units as the AutoCAD Rotation values (radians).
        /// </summary>
        private const double MaxAngleError = 0.08726646259971647;
        /// <summary>
        /// Minimum turn angle at an intermediate path node for the node to be kept as a vertex in
        /// ToVertices.
        /// </summary>
        private const double MinAngleCorrectionError = 0.008726646259971648;
        /// <summary>
        /// Largest gap between joinable texts, as a multiple of text height; IsNear also uses it.
        /// </summary>
        private const double MaxTextInterval = 1.0;
        /// <summary>
        /// Largest distance from the text box to a landing node when there is no shelf, in text
        /// heights.
        /// </summary>
        private const double MaxLandingDistance = 2.0;
        /// <summary>
        /// A shelf may lie at most this many text heights below the text bottom.
        /// </summary>
        private const double MaxShelfGap = 1.0;
        /// <summary>
        /// A shelf may rise at most this many text heights into the text box.
        /// </summary>
        private const double MaxShelfOverlap = 0.3;
        /// <summary>
        /// Minimum ratio of horizontal overlap between text and shelf, used for both the text above
        /// and the text under a shelf.
        /// </summary>
        private const double MinShelfOverlap = 0.3;
        /// <summary>
        /// Vertical tolerance, in text heights, when checking whether a segment runs between two
        /// text rows.
        /// </summary>
        private const double ShelfToleranceFactor = 0.3;
        /// <summary>
        /// Line limit when IsMultipleLinesSearched is set; otherwise only one line is allowed.
        /// </summary>
        private const int MaxLeaderLineCount = 3;

        private readonly UserSettings _settings;
        /// <summary>
        /// Number of segments made from each source entity. An entity is added to the replaced list
        /// only when all of its segments belong to the leader.
        /// </summary>
        private readonly Dictionary<Entity, int> _segmentCountByEntity = new();

        public LeaderRecognizer(UserSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Распознаёт выноски из выделенных примитивов
        /// </summary>
        /// <param name="entities">Выделенные примитивы</param>
        /// <param name="unrecognizedTexts">Не распознанные тексты (с указанием причины)</param>
        /// <returns>Список распознанных выносок. Не пересекающиеся группы</returns>
        public List<RecognizedLeader> Recognize(
            IList<Entity> entities,
            out List<(Entity Entity, UnrecognizedTextReason Reason)> unrecognizedTexts)
        {
            var recognizedLeaders = new List<RecognizedLeader>();

            unrecognizedTexts = new List<(Entity Entity, UnrecognizedTextReason Reason)>();
            // Counts from an earlier call would inflate the totals and keep partly used entities
            // from ever matching.
            _segmentCountByEntity.Clear();

            // Texts outside the XY plane or with no content are reported here and never take part
            // in matching.
            var texts = BuildTexts(entities, unrecognizedTexts);

            // With no usable texts nothing can be matched, but unrecognizedTexts may still hold
            // entries from BuildTexts.
            if (texts.Count == 0)
            {
                return recognizedLeaders;
            }

            // The arrowhead recognizer receives every selected entity, not only the geometry
            // types, and is shared by all later steps.
            var arrowRecognizer = new ArrowheadRecognizer(_settings, entities);
            var geometry = entities.Where(e => SelectionUtils.GeometryTypes.Contains(e.GetType()));

            var segments = BuildSegments(geometry, texts, arrowRecognizer);

            // Groups flagged HasLoop are dropped, so no leader is ever built from them.
            var segmentGroups = BuildSegmentGroups(segments, arrowRecognizer)
                .Where(g => !g.HasLoop)
                .ToList();

            // Arrow nodes are marked only on the surviving groups, before any matching reads them.
            arrowRecognizer.MarkArrowNodes(segmentGroups);

            // Segments are passed in so that two text rows separated by a shelf are not merged
            // into one group.
            var textGroups = BuildTextGroups(texts, segments);
            var candidates = new List<MatchCandidate>();
            foreach (var textGroup in textGroups)
            {
                foreach (var segmentGroup in segmentGroups)
                {
                    // A quick bounding-box test skips pairs that are far apart before the more
                    // costly matching.
                    if (!IsNear(textGroup, segmentGroup))
                    {
                        continue;
                    }

                    // If a shelf segment was found but its lines were rejected, hasShelf stays
                    // true and the no-shelf match is not tried for this pair.
                    var candidate = TryMatchWithShelf(textGroup, segmentGroup, textGroups, out var hasShelf);
                    if (candidate == null && !hasShelf)
                    {
                        candidate = TryMatchWithoutShelf(textGroup, segmentGroup);
                    }

                    if (candidate != null)
                    {
                        candidates.Add(candidate);
                    }
                }
            }

            var usedTextGroups = new HashSet<TextGroup>();
            var usedSegmentGroups = new HashSet<SegmentGroup>();
            // Sorting on a bool puts false first, so every shelf match is taken before any match
            // without a shelf, whatever its score. A shelf candidate scoring 0.9 wins over a
            // non-shelf one scoring 0.1; within each kind, lower scores win.
            foreach (var candidate in candidates
                         .OrderBy(c => c.Shelf == null)
                         .ThenBy(c => c.Score))
            {
                // Greedy acceptance: a candidate is skipped if its segment group or any of its
                // text groups was claimed by an earlier, better one.
                if (usedSegmentGroups.Contains(candidate.SegmentGroup) ||
                    candidate.TextGroups.Any(usedTextGroups.Contains))
                {
                    continue;
                }

                usedSegmentGroups.Add(candidate.SegmentGroup);
                usedTextGroups.UnionWith(candidate.TextGroups);
                recognizedLeaders.Add(CreateRecognizedLeader(candidate, arrowRecognizer));
            }

            // Every text in a group left unclaimed is reported with the NoLeader reason.
            unrecognizedTexts.AddRange(textGroups
                .Where(g => !usedTextGroups.Contains(g))
                .SelectMany(g => g.Texts.Select(t => (Entity: t.Entity, Reason: UnrecognizedTextReason.NoLeader))));

            return recognizedLeaders;
        }

        private static List<SourceText> BuildTexts(
            IEnumerable<Entity> entities,
            List<(Entity Entity, UnrecognizedTextReason Reason)> unrecognizedTexts)
        {
            var texts = new List<SourceText>();
            // Only types listed in SelectionUtils.TextTypes are taken; any of them that is not a
            // DBText is cast to MText to read its normal.
            foreach (var entity in entities.Where(e => SelectionUtils.TextTypes.Contains(e.GetType())))
            {
                var normal = (entity as DBText)?.Normal ?? ((MText)(object)entity).Normal;
                // IsParallelTo accepts a normal pointing along either +Z or -Z.
                if (!normal.IsParallelTo(Vector3d.ZAxis))
                {
                    unrecognizedTexts.Add((entity, UnrecognizedTextReason.NotInXyPlane));
                    continue;
                }
                // SourceText.Create returning null is treated as an empty text.
                var text = SourceText.Create(entity);
                if (text == null)
                {
                    unrecognizedTexts.Add((entity, UnrecognizedTextReason.Empty));
                    continue;
                }

                texts.Add(text);
            }
            return texts;
        }

        private List<Segment> BuildSegments(
            IEnumerable<Entity> geometry,
            List<SourceText> texts,
            ArrowheadRecognizer arrowRecognizer)
        {
            // Nodes are fetched through GetOrCreate, so line endpoints that resolve to the same
            // node link their segments in the graph.
            var nodeIndex = new NodeIndex(texts);
            var segments = new List<Segment>();
            foreach (var entity in geometry)
            {
                // Closed polylines are never treated as leader lines.
                if (IsClosed(entity))
                {
                    continue;
                }

                foreach (var part in GetStraightParts(entity))
                {
                    var (startPoint, endPoint) = part;
                    // SeparateBarbEnds may hand back different nodes than the ones looked up, so
                    // that arrowhead barbs can be kept apart from the line they touch.
                    var (startNode, endNode) = arrowRecognizer.SeparateBarbEnds(
                        nodeIndex,
                        nodeIndex.GetOrCreate(startPoint),
                        nodeIndex.GetOrCreate(endPoint),
                        startPoint,
                        endPoint);
                    // Zero-length pieces and second connections between the same two nodes are
                    // skipped. This keeps at most one segment per node pair, and skipped pieces
                    // are not counted for their entity.
                    if (IsRedundantSegment(startNode, endNode))
                    {
                        continue;
                    }
                    var segment = new Segment(entity, startNode, endNode, startPoint, endPoint);
                    startNode.Segments.Add(segment);
                    endNode.Segments.Add(segment);
                    segments.Add(segment);
                    // TryGetValue leaves segmentCount at 0 for an entity seen for the first time.
                    _segmentCountByEntity.TryGetValue(entity, out var segmentCount);
                    _segmentCountByEntity[entity] = segmentCount + 1;
                }

                if (entity is Polyline polyline)
                {
                    // Polyline taper tips are collected after all of that polyline's segments are
                    // registered.
                    arrowRecognizer.CollectTaperTips(polyline, nodeIndex);
                }
            }

            return segments;
        }

        /// <summary>
        /// Является ли примитив замкнутым
        /// </summary>
        /// <param name="entity">Примитив</param>
        private static bool IsClosed(Entity entity)
        {
            // Types other than the three polyline kinds count as open.
            return entity switch
            {
                Polyline polyline => polyline.Closed,
                Polyline2d polyline2d => polyline2d.Closed,
                Polyline3d polyline3d => polyline3d.Closed,
                _ => false
            };
        }

        /// <summary>
        /// Разобранные на пары точек прямолинейные части примитива
        /// </summary>
        /// <param name="entity">Примитив</param>
        private static List<(Point3d StartPoint, Point3d EndPoint)> GetStraightParts(Entity entity)
        {
            var parts = new List<(Point3d StartPoint, Point3d EndPoint)>();
            switch (entity)
            {
                case Line line:
                    parts.Add((line.StartPoint, line.EndPoint));
                    break;
                case Polyline polyline:
                    // Only straight polyline segments become parts; arc segments are skipped, and
                    // the loop stops before the last vertex, so no closing segment is produced.
                    for (var i = 0; i < polyline.NumberOfVertices - 1; i++)
                    {
                        if (polyline.GetSegmentType(i) != SegmentType.Line)
                        {
                            continue;
                        }
                        parts.Add((polyline.GetPoint3dAt(i), polyline.GetPoint3dAt(i + 1)));
                    }
                    break;
                default:
                    // Other entity types are exploded, and only the resulting Line objects are
                    // kept.
                    var collection = new DBObjectCollection();
                    entity.Explode(collection);
                    foreach (DBObject obj in collection)
                    {
                        if (obj is Line explodedLine)
                        {
                            parts.Add((explodedLine.StartPoint, explodedLine.EndPoint));
                        }

                        // Exploded objects are not in the database and are disposed after their
                        // endpoints are copied, including those that are not lines.
                        obj.Dispose();
                    }
                    break;
            }
            return parts;
        }

        private static bool IsRedundantSegment(Node startNode, Node endNode)
        {
            // True when both ends are the same node or an existing segment already joins the two
            // nodes.
            return ReferenceEquals(startNode, endNode) ||
                   startNode.Segments.Any(s => ReferenceEquals(s.GetOtherNode(startNode), endNode));
        }

        private List<SegmentGroup> BuildSegmentGroups(List<Segment> segments, ArrowheadRecognizer arrowRecognizer)
        {
            // Barbs are unlinked from their nodes first so that the connectivity search below
            // never walks through an arrowhead.
            var barbs = arrowRecognizer.FindBarbs(segments);
            foreach (var barb in barbs)
            {
                barb.StartNode.Segments.Remove(barb);
                barb.EndNode.Segments.Remove(barb);
            }
            var groups = new List<SegmentGroup>();
            var groupByFirstNode = new Dictionary<Node, SegmentGroup>();
            // Each connected component is built once: any segment whose start node is already
            // mapped to a group is skipped.
            foreach (var startSegment in segments)
            {
                if (barbs.Contains(startSegment) || groupByFirstNode.ContainsKey(startSegment.StartNode))
                {
                    continue;
                }
                var nodes = new List<Node> { startSegment.StartNode };
                var groupSegments = new HashSet<Segment>();
                var visitedNodes = new HashSet<Node> { startSegment.StartNode };
                // Breadth-first walk in which the nodes list doubles as the queue; visitedNodes
                // stops cycles from enqueueing a node twice.
                for (var i = 0; i < nodes.Count; i++)
                {
                    foreach (var segment in nodes[i].Segments)
                    {
                        // A HashSet is used because each segment is reached from both of its
                        // nodes.
                        groupSegments.Add(segment);
                        var nextNode = segment.GetOtherNode(nodes[i]);
                        if (!visitedNodes.Add(nextNode))
                        {
                            continue;
                        }
                        nodes.Add(nextNode);
                    }
                }
                var newGroup = new SegmentGroup(nodes, groupSegments.ToList());
                foreach (var node in nodes)
                {
                    // Every node of the component maps to the new group, not only the first one.
                    groupByFirstNode[node] = newGroup;
                }
                groups.Add(newGroup);
            }
            // Each barb joins the group that holds its base node and marks that node as an arrow
            // node; barbs whose base is in no group are dropped.
            foreach (var barb in barbs)
            {
                var FirstNode = ArrowheadRecognizer.GetBarbBaseNode(barb);
                if (!groupByFirstNode.TryGetValue(FirstNode, out var group))
                {
                    continue;
                }
                group.Barbs.Add(barb);
                group.ArrowNodes.Add(FirstNode);
            }
            return groups;
        }

        private List<TextGroup> BuildTextGroups(List<SourceText> texts, List<Segment> segments)
        {
            // Union-find over text indices: every pair is tested and joinable texts are merged, so
            // joining is transitive. With A joinable to B and B to C, all three end in one group
            // even if A and C are far apart.
            var parents = Enumerable.Range(0, texts.Count).ToArray();
            for (var i = 0; i < texts.Count; i++)
            {
                for (var j = i + 1; j < texts.Count; j++)
                {
                    var rootI = FindRoot(parents, i);
                    var rootJ = FindRoot(parents, j);
                    if (rootI == rootJ || !CanJoinTexts(texts[i], texts[j], segments))
                    {
                        continue;
                    }
                    parents[rootI] = rootJ;
                }
            }
            // GroupBy keeps the order in which roots first appear, so groups follow the order of
            // the input texts.
            return texts
                .Select((text, i) => (Text: text, Root: FindRoot(parents, i)))
                .GroupBy(p => p.Root)
                .Select(g => new TextGroup(g.Select(p => p.Text).ToList()))
                .ToList();
        }

        private static int FindRoot(int[] parents, int i)
        {
            // Path halving: each step points a node at its grandparent, shortening later searches.
            while (parents[i] != i)
            {
                parents[i] = parents[parents[i]];
                i = parents[i];
            }

            return i;
        }

        private bool CanJoinTexts(SourceText a, SourceText b, List<Segment> segments)
        {
            if (!AreParallelWithSimilarHeight(a, b))
            {
                return false;
            }
            var height = Math.Max(a.Height, b.Height);
            var maxInterval = MaxTextInterval * height;
            // Both boxes are built in the frame of text a's rotation so that their X and Y ranges
            // can be compared directly.
            var aBox = LocalBox.FromPoints(a.Corners, a.Rotation);
            var bBox = LocalBox.FromPoints(b.Corners, a.Rotation);
            var overlapX = Math.Min(aBox.MaxX, bBox.MaxX) - Math.Max(aBox.MinX, bBox.MinX);
            var overlapY = Math.Min(aBox.MaxY, bBox.MaxY) - Math.Max(aBox.MinY, bBox.MinY);
            // Same row: vertical overlap of at least half the smaller box height; a negative
            // horizontal overlap is a gap. With height 2.5, boxes spanning X 0–10 and 12–20 have a
            // gap of 2, which is within 2.5, so they join.
            if (overlapY >= 0.5 * Math.Min(aBox.Height, bBox.Height))
            {
                return -overlapX <= maxInterval;
            }
            // Stacked rows: they must overlap horizontally, their vertical gap must be within one
            // text height, and no shelf may lie between them.
            if (overlapX > 0 && -overlapY <= maxInterval)
            {
                var upperBox = aBox.CenterY > bBox.CenterY ? aBox : bBox;
                var lowerBox = aBox.CenterY > bBox.CenterY ? bBox : aBox;
                return !HasShelfBetween(upperBox, lowerBox, a.Rotation, height, segments);
            }
            return false;
        }

        private static bool AreParallelWithSimilarHeight(SourceText a, SourceText b)
        {
            // Heights may differ by at most a factor of 1.5 for the texts to be joined.
            var heightRatio = Math.Max(a.Height, b.Height) / Math.Min(a.Height, b.Height);
            return GeometryUtils.AngleDifference(a.Rotation, b.Rotation) <= MaxAngleError && heightRatio <= 1.5;
        }

        private bool HasShelfBetween(
            LocalBox upper, LocalBox lower, double rotation, double height, List<Segment> segments)
        {
            // Any segment roughly parallel to the text that runs between the two rows blocks the
            // join, so text above and below a shelf stays in separate groups.
            foreach (var segment in segments)
            {
                if (GeometryUtils.LineAngleDifference(segment.Angle, rotation) > MaxAngleError)
                {
                    continue;
                }
                var start = GeometryUtils.ToLocal(segment.StartPoint, rotation);
                var end = GeometryUtils.ToLocal(segment.EndPoint, rotation);
                if (IsBetweenRows(start, end, upper, lower, height))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsBetweenRows(
            Point2d start, Point2d end, LocalBox upper, LocalBox lower, double height)
        {
            var minX = Math.Max(upper.MinX, lower.MinX);
            var maxX = Math.Min(upper.MaxX, lower.MaxX);
            // The segment line's Y is taken at the middle of the X range both rows share.
            var centerY = GeometryUtils.GetLineYAt(start, end, (minX + maxX) / 2);
            var tolerance = ShelfToleranceFactor * height;
            // Accepted band: from ShelfToleranceFactor heights below the lower row's top to the
            // same margin above the upper row's bottom.
            var isInRows = centerY >= lower.MaxY - tolerance && centerY <= upper.MinY + tolerance;
            // The segment's X extent must also overlap the shared X range.
            var coversX = Math.Min(maxX, Math.Max(start.X, end.X)) > Math.Max(minX, Math.Min(start.X, end.X));
            return isInRows && coversX;
        }

        private bool IsNear(TextGroup textGroup, SegmentGroup segmentGroup)
        {
            var corners = textGroup.Texts.SelectMany(t => t.Corners).ToList();
            // Texts are inflated by (max(1, 2) + 1) = 3 text heights; for height 2.5 a segment
            // group within 7.5 units of the text corners counts as near.
            var maxInterval = (Math.Max(MaxTextInterval, MaxLandingDistance) + 1) * textGroup.Height;
            return segmentGroup.MaxX >= corners.Min(p => p.X) - maxInterval &&
                   segmentGroup.MinX <= corners.Max(p => p.X) + maxInterval &&
                   segmentGroup.MaxY >= corners.Min(p => p.Y) - maxInterval &&
                   segmentGroup.MinY <= corners.Max(p => p.Y) + maxInterval;
        }

        private MatchCandidate TryMatchWithShelf(
            TextGroup textGroup, SegmentGroup segmentGroup, List<TextGroup> textGroups, out bool hasShelf)
        {
            hasShelf = false;
            var rotation = textGroup.Rotation;
            var box = textGroup.Box;
            var height = textGroup.Height;
            Segment shelf = null;
            var shelfY = 0.0;
            var shelfMinX = 0.0;
            var shelfMaxX = 0.0;
            var score = double.MaxValue;
            foreach (var segment in segmentGroup.Segments)
            {
                if (GeometryUtils.LineAngleDifference(segment.Angle, rotation) > MaxAngleError)
                {
                    continue;
                }
                var start = GeometryUtils.ToLocal(segment.StartPoint, rotation);
                var end = GeometryUtils.ToLocal(segment.EndPoint, rotation);
                // The shelf height is read at the text box's horizontal center, in the text's
                // local frame.
                var y = GeometryUtils.GetLineYAt(start, end, box.CenterX);
                var shelfDistance = box.MinY - y;
                if (!IsShelfDistance(shelfDistance, height))
                {
                    continue;
                }
                var minX = Math.Min(start.X, end.X);
                var maxX = Math.Max(start.X, end.X);
                var overlap = GeometryUtils.GetOverlapRatio(box.MinX, box.MaxX, minX, maxX);
                if (overlap < MinShelfOverlap)
                {
                    continue;
                }
                // Lower is better: distance in heights plus missing overlap. With height 2.5,
                // distance 0.5 and overlap 0.8 the score is 0.2 + 0.2 = 0.4.
                var shelfScore = Math.Abs(shelfDistance) / height + (1 - overlap);
                if (shelfScore < score)
                {
                    score = shelfScore;
                    shelf = segment;
                    shelfY = y;
                    shelfMinX = minX;
                    shelfMaxX = maxX;
                }
            }
            if (shelf == null)
            {
                return null;
            }
            // Set before the lines are checked, so a rejected shelf match still blocks the
            // no-shelf fallback.
            hasShelf = true;
            var startX = GeometryUtils.ToLocal(shelf.StartNode.Point, rotation).X;
            var endX = GeometryUtils.ToLocal(shelf.EndNode.Point, rotation).X;
            // The shelf end with the smaller local X; lines that land there have the text on their
            // right.
            var leftShelfEnd = startX <= endX ? shelf.StartNode : shelf.EndNode;
            // Lines may end at either shelf end, and the shelf itself is excluded so that no path
            // runs along it.
            var paths = FindLinePaths(segmentGroup, n => ReferenceEquals(n, shelf.StartNode) || ReferenceEquals(n, shelf.EndNode), shelf);
            var lines = CreateLines(paths, landing => ReferenceEquals(landing, leftShelfEnd));
            if (lines == null)
            {
                return null;
            }
            // Searching for text under the shelf is optional and controlled by the user settings.
            var textUnderShelf = _settings.IsTextUnderShelfSearched
                ? FindTextUnderShelf(textGroup, textGroups, shelfY, shelfMinX, shelfMaxX)
                : null;
            return new MatchCandidate(textGroup, textUnderShelf, segmentGroup, shelf, paths, lines, score);
        }

        private static bool IsShelfDistance(double distance, double height)
        {
            // Valid range runs from -0.3 to +1.0 text heights measured downward from the text
            // bottom.
            return distance >= -MaxShelfOverlap * height &&
                   distance <= MaxShelfGap * height;
        }

        private static TextGroup FindTextUnderShelf(
            TextGroup textGroup, List<TextGroup> textGroups,
            double shelfY, double shelfMinX, double shelfMaxX)
        {
            TextGroup result = null;
            var score = double.MaxValue;
            foreach (var group in textGroups)
            {
                // Only other groups with roughly the same rotation are considered as the text
                // under the shelf.
                if (ReferenceEquals(group, textGroup) ||
                    GeometryUtils.AngleDifference(group.Rotation, textGroup.Rotation) > MaxAngleError)
                {
                    continue;
                }
                var box = LocalBox.FromPoints(group.Texts.SelectMany(t => t.Corners), textGroup.Rotation);
                // Positive when the group's top lies below the shelf; the smallest distance in
                // range wins, so groups reaching above the shelf are preferred over those further
                // below.
                var distance = shelfY - box.MaxY;
                var overlap = GeometryUtils.GetOverlapRatio(box.MinX, box.MaxX, shelfMinX, shelfMaxX);
                if (!IsShelfDistance(distance, textGroup.Height) || distance >= score || overlap < MinShelfOverlap)
                {
                    continue;
                }
                score = distance;
                result = group;
            }
            return result;
        }

        private MatchCandidate TryMatchWithoutShelf(TextGroup textGroup, SegmentGroup segmentGroup)
        {
            // At least two end nodes are needed, one to land at the text and another for a line to
            // start from.
            if (segmentGroup.EndNodes.Count() < 2)
            {
                return null;
            }
            var box = textGroup.Box;
            // The landing is the group node closest to the text box, measured in the text's local
            // frame.
            var landing = segmentGroup.Nodes
                .Select(n => (Node: n, Distance: box.DistanceToPoint(GeometryUtils.ToLocal(n.Point, textGroup.Rotation))))
                .OrderBy(p => p.Distance)
                .First();
            if (landing.Distance > MaxLandingDistance * textGroup.Height)
            {
                return null;
            }
            // A landing at or left of the text center means the text lies to its right.
            var isTextOnRight = GeometryUtils.ToLocal(landing.Node.Point, textGroup.Rotation).X <= box.CenterX;
            var paths = FindLinePaths(segmentGroup, n => ReferenceEquals(n, landing.Node), null);
            var lines = CreateLines(paths, _ => isTextOnRight);
            if (lines == null)
            {
                return null;
            }
            // The score is the landing distance in text heights.
            var score = landing.Distance / textGroup.Height;
            return new MatchCandidate(textGroup, null, segmentGroup, null, paths, lines, score);
        }

        private static List<List<Node>> FindLinePaths(
            SegmentGroup segmentGroup, Func<Node, bool> isLanding, Segment excluded)
        {
            var paths = new List<List<Node>>();
            // A shortest path to a landing is searched from every end node that is not itself a
            // landing.
            foreach (var node in segmentGroup.EndNodes.Where(n => !isLanding(n)))
            {
                var path = FindPath(node, isLanding, excluded);
                if (path == null)
                {
                    continue;
                }
                // The last node is left out of the search. If an arrow node appears after the
                // first node, the path is cut to start there, dropping any part beyond the
                // arrowhead.
                var barbBaseIndex = path.FindIndex(0, path.Count - 1, segmentGroup.ArrowNodes.Contains);
                if (barbBaseIndex > 0)
                {
                    path = path.GetRange(barbBaseIndex, path.Count - barbBaseIndex);
                }
                // Paths that start at the same node as an earlier one are discarded.
                if (paths.All(p => p[0] != path[0]))
                {
                    paths.Add(path);
                }
            }
            var arrowPaths = paths.Where(p => segmentGroup.ArrowNodes.Contains(p[0])).ToList();
            // When any path starts at an arrowhead, only arrowed paths are kept; otherwise all
            // paths are returned.
            return arrowPaths.Count > 0 ? arrowPaths : paths;
        }

        /// <summary>
        /// Breadth-first search, so the path found has the fewest segments. It runs from 'from' to
        /// the first target reached, both included, and returns null when no target is reachable.
        /// </summary>
        private static List<Node> FindPath(Node from, Func<Node, bool> isTarget, Segment excluded)
        {
            var parents = new Dictionary<Node, Node> { { from, null } };
            var queue = new Queue<Node>();
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // The start node never counts as its own target.
                if (!ReferenceEquals(current, from) && isTarget(current))
                {
                    var path = new List<Node>();
                    // The path is rebuilt by following parent links back from the target.
                    for (var node = current; node != null; node = parents[node])
                    {
                        path.Insert(0, node);
                    }
                    return path;
                }
                foreach (var segment in current.Segments)
                {
                    if (ReferenceEquals(segment, excluded))
                    {
                        continue;
                    }
                    var nextNode = segment.GetOtherNode(current);
                    if (parents.ContainsKey(nextNode))
                    {
                        continue;
                    }
                    parents[nextNode] = current;
                    queue.Enqueue(nextNode);
                }
            }
            return null;
        }

        private List<LeaderLine> CreateLines(List<List<Node>> paths, Func<Node, bool> isTextOnRight)
        {
            var lines = paths
                .Select(p => new LeaderLine(ToVertices(p), isTextOnRight(p[p.Count - 1])))
                .ToList();
            // Null means the whole set of lines breaks the count or segment limits.
            return AreLinesAllowed(lines) ? lines : null;
        }

        private static List<Point3d> ToVertices(List<Node> path)
        {
            // Intermediate nodes where the direction barely turns are dropped. Each turn is
            // measured from the last kept vertex, so a chain of nearly collinear nodes collapses
            // to its two ends. The first and last nodes are always kept.
            var vertices = new List<Point3d> { path[0].Point };
            for (var i = 1; i < path.Count - 1; i++)
            {
                var before = path[i].Point - vertices[vertices.Count - 1];
                var after = path[i + 1].Point - path[i].Point;
                if (before.GetAngleTo(after) > MinAngleCorrectionError)
                {
                    vertices.Add(path[i].Point);
                }
            }
            vertices.Add(path[path.Count - 1].Point);
            return vertices;
        }

        private bool AreLinesAllowed(List<LeaderLine> lines)
        {
            var maxCount = _settings.IsMultipleLinesSearched ? MaxLeaderLineCount : 1;
            // A segment count is vertices minus one. With both options off, exactly one line of
            // one straight segment is allowed.
            var maxSegments = _settings.IsBrokenLinesSearched ? _settings.MaxSegmentsPerLine : 1;
            return lines.Count > 0 && lines.Count <= maxCount &&
                   lines.All(l => l.Vertices.Count - 1 <= maxSegments);
        }

        private RecognizedLeader CreateRecognizedLeader(MatchCandidate candidate, ArrowheadRecognizer arrowRecognizer)
        {
            var textGroup = candidate.TextGroup;
            var texts = candidate.TextGroups.SelectMany(g => g.Texts).ToList();
            // Segments are taken from the paths only; the shelf is appended later, so the line
            // layer comes from a path segment.
            var segments = candidate.Paths.SelectMany(GetPathSegments).Distinct().ToList();
            var leader = new RecognizedLeader
            {
                TextHeight = textGroup.Height,
                Rotation = textGroup.Rotation,
                TextBox = LocalBox.FromPoints(texts.SelectMany(t => t.Corners), textGroup.Rotation),
                TextLayerId = textGroup.Texts[0].Entity.LayerId,
                LineLayerId = segments[0].SourceEntity.LayerId
            };
            leader.Lines.AddRange(candidate.Lines);
            leader.ReplacedEntities.AddRange(texts.Select(t => t.Entity));
            if (candidate.Shelf != null)
            {
                segments.Add(candidate.Shelf);
            }
            if (candidate.TextUnderShelf == null)
            {
                leader.Attachment = candidate.Shelf == null
                    ? TextAttachmentType.AttachmentBottomOfTop
                    : TextAttachmentType.AttachmentBottomLine;
                // \P is the MText paragraph break, so each text line becomes a paragraph.
                leader.Contents = string.Join("\\P", textGroup.Lines.Select(EscapeMText));
            }
            else
            {
                leader.Attachment = TextAttachmentType.AttachmentBottomOfTopLine;
                // With a text under the shelf, the upper group's lines are joined by spaces into
                // one paragraph and the lower group's lines follow as separate paragraphs.
                leader.Contents =
                    EscapeMText(string.Join(" ", textGroup.Lines)) + "\\P" +
                    string.Join("\\P", candidate.TextUnderShelf.Lines.Select(EscapeMText));
            }

            // Barbs are included only when their base node lies on one of the leader's segments.
            var usedNodes = new HashSet<Node>(segments.SelectMany(s => new[] { s.StartNode, s.EndNode }));
            leader.ReplacedEntities.AddRange(segments.Concat(candidate.SegmentGroup.Barbs
                    .Where(b => usedNodes.Contains(ArrowheadRecognizer.GetBarbBaseNode(b))))
                .GroupBy(s => s.SourceEntity)
                .Where(g => g.Count() == _segmentCountByEntity[g.Key])
                .Select(g => g.Key));
            // Paths and Lines share their order because CreateLines maps the paths one to one.
            for (var i = 0; i < candidate.Lines.Count; i++)
            {
                var path = candidate.Paths[i];
                // SetLineArrow receives the line's start node and first segment and returns
                // further entities to replace, which are added to the list.
                leader.ReplacedEntities.AddRange(arrowRecognizer.SetLineArrow(
                    candidate.Lines[i], path[0], GetPathSegments(path).First(), candidate.SegmentGroup, textGroup.Height));
            }
            return leader;
        }

        private static IEnumerable<Segment> GetPathSegments(List<Node> path)
        {
            for (var i = 0; i < path.Count - 1; i++)
            {
                // Each step looks up the segment joining two consecutive path nodes among the
                // remaining adjacency, from which barbs were removed.
                yield return path[i].Segments.First(s => ReferenceEquals(s.GetOtherNode(path[i]), path[i + 1]));
            }
        }

        private static string EscapeMText(string text)
        {
            // Backslashes are escaped first so the backslashes added for braces are not doubled;
            // "a{b}" becomes "a\{b\}".
            return text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }
    }
}
