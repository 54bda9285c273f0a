using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ModPlus.Extensions;
using mpSlope.Enum;
using mpSlope.Model;
using mpSlope.Settings;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpSlope.Utils
{
    /// <summary>
    /// Отрисовка предпросмотра и окончательной геометрии
    /// </summary>
    public static class PatternDrawer
    {
        /// <summary>
        /// Отрисовка линий для предпросмотра и редактирования
        /// </summary>
        /// <param name="lineDatas">Набор данных о линиях</param>
        /// <returns>Коллекция id объектов, которые нарисованы на чертеже</returns>
        public static List<ObjectId> DrawPreviewLinesFromLineDatas(List<LineData> lineDatas)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            var result = new List<ObjectId>();
            using (OpenCloseTransaction acTrans = acCurDb.TransactionManager.StartOpenCloseTransaction())
            {
                // Open the Block table record for write
                BlockTableRecord? acBlkTblRec = acTrans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                for (var index = 0; index < lineDatas.Count; index++)
                {
                    var lineData = lineDatas[index];
                    var line = new Line();                    
                    line.StartPoint = lineData.TopPoint.Point;
                    line.EndPoint = lineData.BottomPoint.Point;
                    acBlkTblRec.AppendEntity(line);
                    acTrans.AddNewlyCreatedDBObject(line, true);
                    result.Add(line.Id);
                }

                acTrans.Commit();
            }

            return result;
        }

        /// <summary>
        /// Отрисовка окончательной геометрии по данным о линиях
        /// </summary>
        /// <param name="lineDatas">Данные о линиях</param>
        /// <returns>Коллекция id объектов, которые нарисованы на чертеже</returns>
        public static List<ObjectId> DrawFinalGeometry(List<LineData> lineDatas)
        {
            // Only the mark builder differs between pattern types; the flip prompt and transaction
            // handling are shared through DrawLinePattern. An unlisted pattern type throws instead
            // of drawing nothing.
            return CurrentSettings.PatternSettings.PatternType switch
            {
                PatternType.Standard => DrawLinePattern(lineDatas, CreateStandardPattern),
                PatternType.Cliff => DrawLinePattern(lineDatas, CreateCliffPattern),
                PatternType.Mining => DrawLinePattern(lineDatas, CreateMiningPattern),
                PatternType.Reinforced => DrawLinePattern(lineDatas, CreateReinforcedPattern),
                PatternType.Retaining => DrawLinePattern(lineDatas, CreateRetainingPattern),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Отрисовка линий по данным о линиях с возможностью предпросмотра
        /// </summary>
        /// <param name="lineDatas">Данные о линиях</param>
        /// <param name="indexAction">Делегат по построению линий в зависимости от параметров, индекса линии и направления извлечения линии из LineData</param>
        /// <returns>Коллекция id объектов, которые нарисованы на чертеже</returns>
        private static List<ObjectId> DrawLinePattern(
            List<LineData> lineDatas, Func<LineData, int, bool, List<Entity>> indexAction)
        {
            // The loop redraws the whole pattern after every "yes" answer, flipping the direction
            // each time, until the user accepts it with any other answer.
            var reverse = false;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            var result = new List<ObjectId>();
            while (true)
            {
                // A regular transaction is used here so an aborted pass removes every mark it
                // created, and the next pass starts from an empty drawing state.
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    // Open the Block table record for write
                    var acBlkTblRec = acTrans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    for (var index = 0; index < lineDatas.Count; index++)
                    {
                        var lineData = lineDatas[index];
                        // The index decides which marks are long and which are short, so it has to
                        // run over the full list in order. Reordering lineDatas shifts the
                        // alternation.
                        var lineEntities = indexAction.Invoke(lineData, index, reverse);
                        var layerName = CurrentSettings.PatternSettings.LayerName;
                        // The layer is checked or created once per line data. When creation fails,
                        // the entities stay on the current layer instead of taking a name that
                        // does not exist.
                        var setLayer = CurrentSettings.PatternSettings.MoveToSetLayer &&
                                       LayerUtils.TryConfirmOrCreateLayer(layerName);
                        foreach (var lineEntity in lineEntities)
                        {
                            if (setLayer)
                                lineEntity.Layer = layerName;
                            acBlkTblRec.AppendEntity(lineEntity);
                            acTrans.AddNewlyCreatedDBObject(lineEntity, true);
                            result.Add(lineEntity.ObjectId);
                        }
                    }

                    // Flushing graphics before the prompt lets the user see the marks from this
                    // pass while answering the question.
                    acCurDb.TransactionManager.QueueForGraphicsFlush();
                    var yesKeyword = ModPlusAPI.Language.GetCommonItem("yes");
                    var yesKeywordPart = SelectionUtils.ExtractUpperCasePartFromKeyword(yesKeyword);
                    var noKeyword = ModPlusAPI.Language.GetCommonItem("no");
                    var noKeywordPart = SelectionUtils.ExtractUpperCasePartFromKeyword(noKeyword);
                    var pko = new PromptKeywordOptions(
                        "\n" + ModPlusAPI.Language.GetItem("msg6"));
                    pko.Keywords.Add(noKeywordPart, noKeywordPart, noKeyword);
                    pko.Keywords.Add(yesKeywordPart, yesKeywordPart, yesKeyword);
                    // AllowNone lets Enter on its own accept the current direction, because only
                    // the "yes" keyword triggers a redraw.
                    pko.AllowNone = true;
                    var pr = acDoc.Editor.GetKeywords(pko);
                    if (pr.StringResult == yesKeywordPart)
                    {
                        // The ids must be cleared before the abort, because the aborted entities
                        // no longer exist in the database.
                        result.Clear();
                        acTrans.Abort();
                        reverse = !reverse;
                    }
                    else
                    {
                        acTrans.Commit();
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Отрисовка стандартного паттерна
        /// </summary>
        /// <param name="lineData"></param>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private static List<Entity> CreateStandardPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            // Alternates marks: even indexes get a long mark and odd indexes a short one, so index
            // 0 is always long.
            if (index % 2 == 1)
            {
                return SetShortMarkLength(line);
            }

            return SetBigMarkLength(line);
        }

        /// <summary>
        /// Отрисовка паттерна типа "Обрыв"
        /// </summary>
        /// <param name="lineData"></param>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private static List<Entity> CreateCliffPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            return SetBigMarkLength(line);
        }

        /// <summary>
        /// Отрисовка паттерна типа "Выработка"
        /// </summary>
        /// <param name="lineData"></param>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private static List<Entity> CreateMiningPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            // Every third mark is long: indexes 0, 3, 6 are long and the two between each pair are
            // short.
            if (index % 3 == 1 || index % 3 == 2)
            {
                return SetShortMarkLength(line);
            }

            return SetBigMarkLength(line);
        }

        /// <summary>
        /// Отрисовка паттерна типа "Укрепление"
        /// </summary>
        /// <param name="lineData"></param>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private static List<Entity> CreateReinforcedPattern(LineData lineData, int index, bool reverse)
        {
            var line = lineData.CreateLine(reverse);
            if (index % 2 == 1)
            {
                // Odd marks are short and also get a small circle placed along the line.
                return SetShortMarkLength(line, true);
            }

            return SetBigMarkLength(line);
        }

        /// <summary>
        /// Отрисовка паттерна типа "Подпорная стенка"
        /// </summary>
        /// <param name="lineData"></param>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        private static List<Entity> CreateRetainingPattern(LineData lineData, int index, bool reverse)
        {
            // A polyline is used because the shape needs segment widths, which a Line cannot
            // carry.
            var polyline = lineData.CreatePolyline(reverse); // Polyline created for only two points (to draw linetype!)
            return SetRetainingLine(polyline, lineData);
        }

        /// <summary>
        /// Установка свойств подпорной линии
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="lineData"></param>
        /// <returns></returns>
        private static List<Entity> SetRetainingLine(Polyline polyline, LineData lineData)
        {
            // The tick offset is perpendicular to the boundary direction at the top point, not to
            // the mark itself.
            var vector = lineData.TopPoint.DirectionAtPoint.GetNormal();
            var patternStep = CurrentSettings.PatternSettings.PatternStep;
            var percentOfMiddle = 0.02;
            // The wide end of the wedge is a quarter of the pattern step, and it narrows by 2% on
            // the first segment. Example: step 4 gives width 1, which tapers to 0.98 and then to
            // 0.
            var lineWidth = patternStep / 4;
            var halfStepWidth = lineWidth * percentOfMiddle;
            var length = polyline.Length;
            // The sideways offset is 2% of the mark length. Example: a mark of length 10 gives an
            // offset of 0.2.
            var halfLineVector = vector.GetPerpendicularVector().GetNormal() * (length * percentOfMiddle); // Часть перпендикулярного вектора (будет добавлен к центральной точке линии, для добавления технологического отступа)
            var halfLineStart1 = polyline.StartPoint + halfLineVector;
            var halfLineStart2 = polyline.StartPoint - halfLineVector;
            // Of the two candidate points on either side of the start, the one closer to the
            // bottom point becomes the middle vertex.
            var dist1 = halfLineStart1.DistanceTo(lineData.BottomPoint.Point); // Определение вершины линии, которая будет ближе к нулевой точке (у штрихов на нижней линии (нижней по высоте, а не по отношению к направлению обхода) всегда вершина линии начинается с нулевой точки)
            var dist2 = halfLineStart2.DistanceTo(lineData.BottomPoint.Point);
            var secondStartPoint = dist1 < dist2 ? halfLineStart1 : halfLineStart2; // Если расстояние у первой точки от полилинии до линии из lineData меньше, чем у второй, использовать первую точку - трюк для отрисовки подпорной стенки
            var secondEndPoint = polyline.EndPoint; // И здесь тоже трюк, второй вершиной полилинии является ее конечная точка, даже если полученная ранее вершина полилинии ближе к нулевой точке, то есть она будет разрывом линии
            // The two-point polyline is rebuilt as start, offset point, end. Vertex 1 is removed
            // first so the original end is not kept twice.
            polyline.RemoveVertexAt(1);
            polyline.AddVertexAt(1, secondStartPoint.ConvertTo2d(), 0, 0, 0);
            polyline.AddVertexAt(2, secondEndPoint.ConvertTo2d(), 0, 0, 0);
            // Segment 0 runs from the full width to slightly narrower, and segment 1 runs from
            // there down to zero, which gives a tapered wedge.
            polyline.SetStartWidthAt(0, lineWidth);
            polyline.SetEndWidthAt(0, lineWidth - halfStepWidth);
            polyline.SetStartWidthAt(1, lineWidth - halfStepWidth);
            polyline.SetEndWidthAt(1, 0);
            List<Entity> result = [polyline];
            SetPropertiesToMainLines(result);
            return [polyline];
        }

        /// <summary>
        /// Установка свойств для стандартной линии
        /// </summary>
        /// <param name="line"></param>
        /// <returns>Возвращает коллекцию отрисовываемых объектов, для того, чтобы хватало сил на OOP и процедурный стиль одновременно</returns>
        private static List<Entity> SetShortMarkLength(Line line, bool forReinforcement = false)
        {
            var result = new List<Entity>();
            // Lengths are measured on the XY projection so that settings act in plan. The Z rise
            // is added back afterwards in proportion to the planar length.
            var projectedLine = (Line)line.GetOrthoProjectedCurve(
                new Plane(Point3d.Origin, Vector3d.ZAxis));
            var shortMarkLength = CurrentSettings.PatternSettings.ShortMarkLength;
            var lineVector = line.Delta;
            var projectedVector = projectedLine.Delta;
            // The short mark is either an absolute plan length or a percentage of the plan length.
            // Example: 30 with a plan length of 20 gives 6.
            var percVector = CurrentSettings.PatternSettings.ShortMarkLengthAbsolute
                ? projectedVector.GetNormal() * shortMarkLength
                : projectedVector * (shortMarkLength / 100);
            if (forReinforcement)
            {
                var offset = CurrentSettings.PatternSettings.BottomOffset;
                // This is the plan vector up to the bottom offset. It is used only to cap where
                // the circle can sit.
                var bottomOffsetVector = CurrentSettings.PatternSettings.BottomOffsetAbsolute
                    ? projectedVector * ((projectedLine.Length - offset) / projectedLine.Length)
                    : projectedVector * ((100 - offset) / 100);
                var minLength = percVector.Length;
                var maxLength = bottomOffsetVector.Length;
                var patternStep = CurrentSettings.PatternSettings.PatternStep;
                // The circle sits one pattern step past the short mark's end, but never beyond the
                // bottom offset. Example: short 3, step 4, max 10 places it at 7.
                var diff = minLength + patternStep;
                diff = diff > maxLength ? maxLength : diff;
                var vector = projectedVector * (diff / projectedLine.Length);
                // This restores Z in the same ratio, so the circle lies on the sloped line.
                vector += new Vector3d(0, 0, lineVector.Z) * (vector.Length / projectedVector.Length);
                var point = line.StartPoint + vector;
                // The circle radius is one thirtieth of the pattern step.
                Circle circle = new Circle(point, Vector3d.ZAxis, patternStep / 30);
                result.Add(circle);
            }

            // Z is scaled by the same fraction as the plan vector. Example: a plan fraction of 0.3
            // with a Z rise of 5 adds 1.5.
            percVector += new Vector3d(0, 0, lineVector.Z) * (percVector.Length / projectedVector.Length);
            var endPoint = line.StartPoint + percVector;
            line.EndPoint = endPoint;
            result.Add(line);
            // Secondary colour is applied to both the short line and its circle.
            SetPropertiesToSecondaryLines(result);
            return result;
        }

        private static List<Entity> SetBigMarkLength(Line line)
        {
            var result = new List<Entity>();
            var projectedLine = (Line)line.GetOrthoProjectedCurve(
                new Plane(Point3d.Origin, Vector3d.ZAxis));
            var offset = CurrentSettings.PatternSettings.BottomOffset;
            var lineVector = line.Delta;
            var projectedVector = projectedLine.Delta;
            // The long mark stops short of the bottom line by an absolute offset or by a
            // percentage. Example: a 10% offset on a plan length of 20 gives 18.
            var bigMarkVector = CurrentSettings.PatternSettings.BottomOffsetAbsolute
                ? projectedVector.GetNormal() * (projectedLine.Length - offset)
                : projectedVector * ((100 - offset) / 100);
            bigMarkVector += new Vector3d(0, 0, lineVector.Z) * (bigMarkVector.Length / projectedVector.Length); // Взвращение оси Z в результирующий вектор
            var endPoint = line.StartPoint + bigMarkVector;
            line.EndPoint = endPoint;
            result.Add(line);
            SetPropertiesToMainLines(result);
            return [line];
        }

        /// <summary>
        /// Установить свойства основных линий, которое должны иметь все линии для сечений и полилинии
        /// </summary>
        /// <param name="entities"></param>
        private static void SetPropertiesToMainLines(List<Entity> entities)
        {
            foreach (var entity in entities) entity.Color = CurrentSettings.PatternSettings.MainLineColor.GetColor();
        }

        /// <summary>
        /// Установка свойств для отрезков, которые рисуются не у каждой линии
        /// </summary>
        /// <param name="entities"></param>
        private static void SetPropertiesToSecondaryLines(List<Entity> entities)
        {
            foreach (var entity in entities) entity.Color = CurrentSettings.PatternSettings.SecondaryLineColor.GetColor();
        }
    }
}
