/*
 * Turns a list of LineData into geometry in the current space: plain preview lines from top to
 * bottom point, or a finished slope pattern chosen by PatternSettings.PatternType.
 * DrawFinalGeometry picks a per-line creator, and DrawLinePattern calls it for every LineData with
 * its index and a reverse flag, adds the results in one transaction and asks the user whether to
 * redraw reversed before committing. The creators shorten each line to a big or short mark, may
 * add a small circle or turn the mark into a tapered polyline, and colour it. All sizing reads
 * CurrentSettings.PatternSettings, which must be assigned before final drawing.
 */
namespace solnoriaSlope.Utils
{
    using System;
    using System.Collections.Generic;
    using Enum;
    using Model;
    using ModPlus_nanoCAD.Extensions;
    using Settings;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;

    /// <summary>
    /// Pattern drawer
    /// </summary>
    public static class PatternDrawer
    {
        /// <summary>
        /// Draws preview lines
        /// </summary>
        /// <param name="lineDatas">Line datas</param>
        /// <returns>Drawn object IDs</returns>
        public static List<ObjectId> DrawPreviewLinesFromLineDatas(List<LineData> lineDatas)
        {
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            var lineIds = new List<ObjectId>();
            // All objects are new and are committed together, so the returned ids match lineDatas
            // in order; an empty list still commits and returns an empty list.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var space = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                for (int i = 0; i < lineDatas.Count; i++)
                {
                    var lineData = lineDatas[i];
                    // Preview lines are not shortened: each runs the full distance from the top
                    // point to the bottom point.
                    var line = new Line
                    {
                        StartPoint = lineData.TopPoint.Point,
                        EndPoint = lineData.BottomPoint.Point
                    };
                    space.AppendEntity(line);
                    tr.AddNewlyCreatedDBObject(line, true);
                    lineIds.Add(line.Id);
                }

                tr.Commit();
            }

            return lineIds;
        }

        /// <summary>
        /// Final draw method
        /// </summary>
        /// <param name="lineDatas"></param>
        /// <returns></returns>
        public static List<ObjectId> DrawFinalGeometry(List<LineData> lineDatas)
        {
            // Each pattern type maps to a creator with the same signature, and DrawLinePattern
            // does the adding, layering and confirmation. An unlisted value throws, and a null
            // PatternSettings throws here before anything is drawn.
            switch (CurrentSettings.PatternSettings.PatternType)
            {
                case PatternType.Standard:
                    return DrawLinePattern(lineDatas, CreateStandardPattern);
                case PatternType.Cliff:
                    return DrawLinePattern(lineDatas, CreateCliffPattern);
                case PatternType.Mining:
                    return DrawLinePattern(lineDatas, CreateMiningPattern);
                case PatternType.Reinforced:
                    return DrawLinePattern(lineDatas, CreateReinforcedPattern);
                case PatternType.Retaining:
                    return DrawLinePattern(lineDatas, CreateRetainingPattern);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Draws all line pattern
        /// </summary>
        /// <param name="lineDatas">Data</param>
        /// <param name="indexAction">Action</param>
        /// <returns></returns>
        private static List<ObjectId> DrawLinePattern(List<LineData> lineDatas, Func<LineData, int, bool, List<Entity>> indexAction)
        {
            // The reverse flag starts false and flips on every yes answer, so the creators
            // alternately receive false and true until the user accepts.
            bool reverse = false;
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            var createdObjects = new List<ObjectId>();
            while (true)
            {
                // A full transaction is used here because a rejected pass must be rolled back with
                // Abort.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var space = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    for (int i = 0; i < lineDatas.Count; i++)
                    {
                        var lineData = lineDatas[i];
                        // The creator gets the position i so it can alternate mark types; it may
                        // return several entities, such as a line and a circle.
                        List<Entity> entities = indexAction.Invoke(lineData, i, reverse);
                        string layerName = CurrentSettings.PatternSettings.LayerName;
                        // Entities move to the configured layer only when MoveToSetLayer is on and
                        // the layer exists or could be created; otherwise they keep the current
                        // layer.
                        bool setLayer = CurrentSettings.PatternSettings.MoveToSetLayer && LayerUtils.TryConfirmOrCreateLayer(layerName);
                        foreach (var entity in entities)
                        {
                            if (setLayer)
                                entity.Layer = layerName;
                            space.AppendEntity(entity);
                            tr.AddNewlyCreatedDBObject(entity, true);
                            createdObjects.Add(entity.ObjectId);
                        }
                    }

                    // The flush shows the uncommitted entities before the prompt, so the user can
                    // see the result being asked about.
                    db.TransactionManager.QueueForGraphicsFlush();
                    string yes = ModPlusAPI.Language.GetCommonItem("yes");
                    string shortYes = SelectionUtils.ExtractUpperCasePartFromKeyword(yes);

                    string no = ModPlusAPI.Language.GetCommonItem("no");
                    string shortNo = SelectionUtils.ExtractUpperCasePartFromKeyword(no);
                    var pareKeyword = new HostMgd.EditorInput.PromptKeywordOptions($"\n{ModPlusAPI.Language.GetItem("msg6")}");
                    pareKeyword.Keywords.Add(shortNo, shortNo, no);
                    pareKeyword.Keywords.Add(shortYes, shortYes, yes);
                    // With AllowNone, Enter returns no keyword; Enter, no and a cancel all differ
                    // from shortYes and so commit.
                    pareKeyword.AllowNone = true;

                    var result = doc.Editor.GetKeywords(pareKeyword);
                    if (result.StringResult == shortYes)
                    {
                        // On yes, the ids are cleared along with the aborted entities, and the
                        // loop redraws with the opposite reverse value.
                        createdObjects.Clear();
                        tr.Abort();
                        reverse = !reverse;
                        continue;
                    }

                    tr.Commit();
                    return createdObjects;
                }
            }
        }

        /// <summary>
        /// Creates standard pattern
        /// </summary>
        /// <param name="lineData">Line data</param>
        /// <param name="index">Line index</param>
        /// <param name="reverse">Should reverse</param>
        /// <returns></returns>
        private static List<Entity> CreateStandardPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            List<Entity> entities;
            // Standard alternates by index: 0 big, 1 short, 2 big, 3 short.
            if (index % 2 == 1)
                entities = SetShortMarkLength(line);
            else
                entities = SetBigMarkLength(line);
            return entities;
        }

        /// <summary>
        /// Creates cliff pattern
        /// </summary>
        /// <param name="lineData">Line data</param>
        /// <param name="index">Line index</param>
        /// <param name="reverse">Should reverse</param>
        /// <returns></returns>
        private static List<Entity> CreateCliffPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            return SetBigMarkLength(line);
        }

        /// <summary>
        /// Creates mining pattern
        /// </summary>
        /// <param name="lineData">Line data</param>
        /// <param name="index">Line index</param>
        /// <param name="reverse">Should reverse</param>
        /// <returns></returns>
        private static List<Entity> CreateMiningPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            List<Entity> entities;
            // Mining repeats a three-line cycle: 0 big, 1 and 2 short, 3 big, 4 and 5 short.
            if (index % 3 == 1 || index % 3 == 2)
                entities = SetShortMarkLength(line);
            else
                entities = SetBigMarkLength(line);
            return entities;
        }

        /// <summary>
        /// Creates reinforced pattern
        /// </summary>
        /// <param name="lineData">Line data</param>
        /// <param name="index">Line index</param>
        /// <param name="reverse">Should reverse</param>
        /// <returns></returns>
        private static List<Entity> CreateReinforcedPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            List<Entity> entities;
            // Follows the Standard alternation, but short marks also get a circle.
            if (index % 2 == 1)
                entities = SetShortMarkLength(line, true);
            else
                entities = SetBigMarkLength(line);
            return entities;
        }

        /// <summary>
        /// Creates retaining pattern
        /// </summary>
        /// <param name="lineData">Line data</param>
        /// <param name="index">Line index</param>
        /// <param name="reverse">Should reverse</param>
        /// <returns></returns>
        private static List<Entity> CreateRetainingPattern(
            LineData lineData, 
            int index, 
            bool reverse)
        {
            // A polyline is needed because this mark becomes a two-segment wedge with per-segment
            // widths.
            var line = lineData.CreatePolyline(reverse);
            return SetRetainingLine(line, lineData);
        }

        /// <summary>
        /// Sets polyline for retaining pattern
        /// </summary>
        /// <param name="polyline">Polyline</param>
        /// <param name="lineData">Line data</param>
        /// <returns>Changed entities</returns>
        private static List<Entity> SetRetainingLine(Polyline polyline, LineData lineData)
        {
            // With patternStep 4, topWidth is 1 and topPartWidth 0.02, so the first segment
            // narrows from 1 to 0.98 and the second from 0.98 to 0.
            var normalVector = lineData.TopPoint.DirectionAtPoint.GetNormal();
            double patternStep = CurrentSettings.PatternSettings.PatternStep;
            double mainWidth = 0.02;
            double topWidth = patternStep / 4;
            double topPartWidth = topWidth * mainWidth;
            double length = polyline.Length;
            // The sideways offset is 2 percent of the polyline length, perpendicular to the
            // direction at the top point: 0.2 for a 10-unit polyline.
            var perpendicularVector = normalVector.GetPerpendicularVector().GetNormal() * (length * mainWidth);

            var secondPoint1 = polyline.StartPoint + perpendicularVector;
            var secondPoint2 = polyline.StartPoint - perpendicularVector;

            var distance1 = secondPoint1.DistanceTo(lineData.BottomPoint.Point);
            var distance2 = secondPoint2.DistanceTo(lineData.BottomPoint.Point);

            // Of the two sides, the candidate nearer the bottom point is kept.
            var secondPoint = distance1 < distance2 ? secondPoint1 : secondPoint2;

            // The end point is read before vertex 1 is removed, then re-added as the third vertex,
            // giving the order start, offset point, original end.
            var thirdPoint = polyline.EndPoint;

            polyline.RemoveVertexAt(1);
            polyline.AddVertexAt(1, secondPoint.ConvertTo2d(), 0, 0, 0);
            polyline.AddVertexAt(2, thirdPoint.ConvertTo2d(), 0, 0, 0);
            polyline.SetStartWidthAt(0, topWidth);
            polyline.SetEndWidthAt(0, topWidth - topPartWidth);
            polyline.SetStartWidthAt(1, topWidth - topPartWidth);
            polyline.SetEndWidthAt(1, 0);
            SetPropertiesToMainLines(new List<Entity>(1) {polyline});
            return new List<Entity>(1) {polyline};
        }

        /// <summary>
        /// Sets line length to the short mark length
        /// </summary>
        /// <param name="line">The passed line</param>
        /// <param name="forReinforcement">Is 'Reinforced' regime and short mark is active and can create different bottom offset</param>
        /// <returns>Returns changed entities</returns>
        private static List<Entity> SetShortMarkLength(Line line, bool forReinforcement = false)
        {
            var changedEntities = new List<Entity>();

            // Marks are sized by the length of their projection onto the XY plane, whatever the Z
            // difference between the ends.
            var projectedLine = (Line)line.GetOrthoProjectedCurve(new Plane(Point3d.Origin, Vector3d.ZAxis));

            double shortMarkLength = CurrentSettings.PatternSettings.ShortMarkLength;
            var lineDirection = line.Delta;
            var projectedDirection = projectedLine.Delta;
            // Absolute mode uses ShortMarkLength as a plan length, relative mode as a percentage:
            // with a 10-unit projection, absolute 3 and relative 30 both give 3.
            var shortMarkVector = CurrentSettings.PatternSettings.ShortMarkLengthAbsolute
                ? projectedDirection.GetNormal() * shortMarkLength
                : projectedDirection * (shortMarkLength / 100);

            if (forReinforcement)
            {
                double bottomOffset = CurrentSettings.PatternSettings.BottomOffset;
                // Both branches give the plan distance to where a big mark would end: with plan
                // length 10, offset 1 absolute or 10 relative gives 9.
                var bottomOffsetVector = CurrentSettings.PatternSettings.BottomOffsetAbsolute
                    ? projectedDirection * ((projectedLine.Length - bottomOffset) / projectedLine.Length)
                    : projectedDirection * ((100 - bottomOffset) / 100);
                double testConditionLength = shortMarkVector.Length;
                double finalOffset = bottomOffsetVector.Length;
                double patternStep = CurrentSettings.PatternSettings.PatternStep;
                // The circle sits one patternStep past the short mark's end but never beyond the
                // big-mark end: short 3, step 2 and end 9 give 5; step 8 would give 11, capped to
                // 9.
                double addition = testConditionLength + patternStep;
                addition = addition > finalOffset ? finalOffset : addition;
                var circleCenterVector = projectedDirection * (addition / projectedLine.Length);
                // Z is added in proportion to the plan distance, which puts the centre on the
                // original 3D line; the radius is patternStep / 30.
                circleCenterVector += new Vector3d(0, 0, lineDirection.Z) * (circleCenterVector.Length / projectedDirection.Length);
                var circleCenter = line.StartPoint + circleCenterVector;
                var circle = new Circle(circleCenter, Vector3d.ZAxis, patternStep / 30);
                changedEntities.Add(circle);
            }

            // The same proportional Z keeps the short mark's new end on the original line.
            // shortMarkVector.Length was read above, before this addition, so the circle spacing
            // uses plan length.
            shortMarkVector += new Vector3d(0, 0, lineDirection.Z) * (shortMarkVector.Length / projectedDirection.Length);

            var secondPoint = line.StartPoint + shortMarkVector;
            line.EndPoint = secondPoint;
            changedEntities.Add(line);

            // The circle, if any, comes first in the list and the line last; both take the
            // secondary colour.
            SetPropertiesToSecondaryLines(changedEntities);

            return changedEntities;
        }

        /// <summary>
        /// Sets line length according to the bottom offset
        /// </summary>
        /// <param name="line">The passed line</param>
        /// <returns>Returns changed entities</returns>
        private static List<Entity> SetBigMarkLength(Line line)
        {
            var changedEntities = new List<Entity>();

            var projectedLine = (Line)line.GetOrthoProjectedCurve(new Plane(Point3d.Origin, Vector3d.ZAxis));
            double bottomOffset = CurrentSettings.PatternSettings.BottomOffset;
            var lineDirection = line.Delta;
            var projectedDirection = projectedLine.Delta;
            // Absolute mode stops bottomOffset plan units short of the far end, relative mode
            // keeps (100 - bottomOffset) percent: plan length 10 with absolute 2 or relative 20
            // both leave 8.
            var bottomOffsetVector = CurrentSettings.PatternSettings.BottomOffsetAbsolute
                ? projectedDirection.GetNormal() * (projectedLine.Length - bottomOffset)
                : projectedDirection * ((100 - bottomOffset) / 100);
            bottomOffsetVector += new Vector3d(0, 0, lineDirection.Z) * (bottomOffsetVector.Length / projectedDirection.Length);

            var secondPoint = line.StartPoint + bottomOffsetVector;
            line.EndPoint = secondPoint;
            changedEntities.Add(line);

            // Big marks take the main colour; the line is the only entity returned.
            SetPropertiesToMainLines(changedEntities);

            return new List<Entity>(1) { line };
        }

        /// <summary>
        /// Sets properties to main lines
        /// </summary>
        /// <param name="entities">Passed entities</param>
        private static void SetPropertiesToMainLines(List<Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.Color = CurrentSettings.PatternSettings.MainLineColor.GetColor();
            }
        }

        /// <summary>
        /// Sets properties to secondary lines
        /// </summary>
        /// <param name="entities">Passed entities</param>
        private static void SetPropertiesToSecondaryLines(List<Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.Color = CurrentSettings.PatternSettings.SecondaryLineColor.GetColor();
            }
        }
    }
}
