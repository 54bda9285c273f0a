/*
 * Runs the interactive slope-hatch loop. For each top and bottom curve the user picks, it builds
 * line data with ComplexPerpendicularPatternAlgorithm and draws preview lines. It then lets the
 * user re-edit ranges of those lines with a jig, erases the previews and draws the final geometry,
 * optionally under a wipeout mask and inside a group. Each pair is handled in one transaction,
 * which the helpers reach through TopTransaction, so they work only while that transaction is
 * open. The ids in _drawnPreviewForEditLines stay index-aligned with lineDatas, and both are
 * sliced by the same ranges during editing.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using mpSlope.Enum;
using mpSlope.Jigs;
using mpSlope.Model;
using mpSlope.PatternAlgorithm;
using mpSlope.Settings;
using mpSlope.Utils;
using ModPlus.Extensions;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Math = System.Math;

namespace mpSlope
{
    /// <summary>
    /// Класс для создания штриховки уклона
    /// </summary>
    public class PatternCreator
    {
        public bool HaveAtLeastOnePatternBeenCreated;
        /// <summary>
        /// Holds the transient highlight copies shown while the user picks; picks add to it and
        /// EraseAllTransient empties it.
        /// </summary>
        private readonly List<Entity> _activeTransient = new List<Entity>();

        /// <summary>
        /// Ids of the preview lines now in the database, where position i is the preview of
        /// lineDatas[i]; editing removes and reinserts ranges so this alignment holds.
        /// </summary>
        private readonly List<ObjectId> _drawnPreviewForEditLines = new List<ObjectId>();
        private readonly NonConfigurationSettings _promptSettings = CurrentSettings.NonConfigurationSettings;

        /// <summary>
        /// Loops until the top-curve prompt is cancelled, which is the only return path and gives
        /// false; cancelling the bottom-curve prompt just restarts the loop.
        /// </summary>
        public bool CreateSlopePattern()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            while (true)
            {
                using (var t = db.TransactionManager.StartTransaction())
                {
                    if (!SelectionUtils.GetCurveFromUser(Language.GetItem("msg13"), out Curve topCurve))
                    {
                        t.Abort();
                        return false;
                    }

                    // Keeps the top curve highlighted while the bottom curve is being picked.
                    TransientUtils.CloneEntityToTransient(_activeTransient, 1, topCurve);

                    // Cancelling here aborts this pair, clears the highlight and goes back to
                    // asking for a top curve.
                    if (!SelectionUtils.GetCurveFromUser(Language.GetItem("msg14"), out Curve bottomCurve))
                    {
                        t.Abort();
                        TransientUtils.EraseAllTransient(_activeTransient);
                        continue;
                    }

                    // смена начальной отметки для отмены
                    if (CurrentSettings.NonConfigurationSettings.IsUndoOnEveryDrawCycle)
                        Autodesk.AutoCAD.Internal.Utils.SetUndoMark(true);

                    // Curve directions must agree before the mask and the algorithm read their
                    // points in order; bottomCurve may be reversed in place.
                    ReverseCurveIfNeeded(topCurve, bottomCurve);
                    
                    ObjectId createdMask = ObjectId.Null;
                    if (CurrentSettings.PatternSettings.MaskNeeded)
                    {
                        // The mask is added before the pattern lines, which is why FixDrawOrder
                        // later has to raise the lines above it.
                        createdMask = CreateMaskIfNeeded(topCurve, bottomCurve);
                    }

                    var algorithm = new ComplexPerpendicularPatternAlgorithm();
                    // This list is edited in place by RequestEditing and is later drawn as the
                    // final geometry.
                    var lineDatas = algorithm.Build(topCurve, bottomCurve, CurrentSettings.PatternSettings.PatternStep, 3);

                    var drawnRawLines = PatternDrawer.DrawPreviewLinesFromLineDatas(lineDatas);
                    _drawnPreviewForEditLines.AddRange(drawnRawLines);

                    // Each call handles one edit round and returns false only when the first
                    // preview pick is cancelled; transients left by a round are cleared before the
                    // next one.
                    while (RequestEditing(lineDatas, bottomCurve))
                    {
                        TransientUtils.EraseAllTransient(_activeTransient);
                    }

                    TransientUtils.EraseAllTransient(_activeTransient);
                    // The previews are erased first, so only the final lines remain for this
                    // pattern.
                    EraseAndGraphicFlushEntities(_drawnPreviewForEditLines);

                    var resultLines = PatternDrawer.DrawFinalGeometry(lineDatas);

                    if (createdMask != ObjectId.Null)
                    {
                        // The lines go to the top of the draw order before the mask id joins the
                        // list, so the mask stays beneath them but is still grouped with them.
                        FixDrawOrder(resultLines);
                        resultLines.Add(createdMask);
                    }

                    GroupPattern(resultLines);

                    // Clearing the list keeps the ids of erased previews out of the next pair's
                    // editing.
                    _drawnPreviewForEditLines.Clear();
                    HaveAtLeastOnePatternBeenCreated = true;
                    t.Commit();
                }

                // This closes the undo mark opened before the curves were aligned, so when the
                // setting is on, each drawn pattern is undone as one step.
                if (CurrentSettings.NonConfigurationSettings.IsUndoOnEveryDrawCycle)
                    Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);
            }
        }

        /// <summary>
        /// Создание маски (если нужно)
        /// Вызывается внутри транзакции
        /// </summary>
        /// <returns></returns>
        private ObjectId CreateMaskIfNeeded(Curve topCurve, Curve bottomCurve)
        {
            var wipeout = new Wipeout();

            // точки нужно повернуть
            List<Point2d> points = GeometryUtils.GetDefiningPointsFromCurve(topCurve);
            List<Point2d> deepCurvePoints = GeometryUtils.GetDefiningPointsFromCurve(bottomCurve);
            // The boundary runs along the top curve and comes back along the reversed bottom
            // curve; for example, top A,B,C and bottom D,E,F give A,B,C,F,E,D, and the repeated
            // first point then closes it.
            deepCurvePoints.Reverse();
            points.AddRange(deepCurvePoints);
            points.Add(points[0]);

            // The points are 2D, so the Z of the picked curves is dropped from the mask.
            wipeout.SetFrom(new Point2dCollection(points.ToArray()), Vector3d.ZAxis);

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction transaction = db.TransactionManager.TopTransaction;

            var cs = (BlockTableRecord)transaction.GetObject(
                db.CurrentSpaceId, OpenMode.ForWrite);

            string layerName = CurrentSettings.PatternSettings.LayerName;
            // A layer is set only when moving to a layer is enabled and the layer exists or could
            // be created; otherwise this code sets no layer.
            var isDesiredLayerSet = CurrentSettings.PatternSettings.MoveToSetLayer && LayerUtils.TryConfirmOrCreateLayer(layerName);
            if (isDesiredLayerSet)
                wipeout.Layer = layerName;

            cs.AppendEntity(wipeout);
            transaction.AddNewlyCreatedDBObject(wipeout, true);
            // Queues a redraw so the mask is visible during preview editing.
            transaction.TransactionManager.QueueForGraphicsFlush();
            return wipeout.Id;
        }

        /// <summary>
        /// Изменить порядок отображения (фиксит порядок для маски в том числе)
        /// </summary>
        private void FixDrawOrder(List<ObjectId> ids)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction transaction = db.TransactionManager.TopTransaction;
            var cs = (BlockTableRecord)(transaction.GetObject(
                db.CurrentSpaceId, OpenMode.ForRead));
            // MoveToTop lifts the given ids above the other entities of the current space,
            // including the mask made earlier.
            var dot = (DrawOrderTable)transaction.GetObject(cs.DrawOrderTableId, OpenMode.ForWrite);

            var idsCollection = new ObjectIdCollection(ids.ToArray());
            dot.MoveToTop(idsCollection);
        }

        /// <summary>
        /// Создание группировки
        /// </summary>
        private void GroupPattern(List<ObjectId> rawLines)
        {
            PatternGroupingType groupingType = CurrentSettings.PatternSettings.PatternGroupingType;
            // With no grouping, the final entities are left as separate objects.
            if (groupingType == PatternGroupingType.None)
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction transaction = db.TransactionManager.TopTransaction;

            DBDictionary groupDict = (DBDictionary)transaction.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
            var newGroup = new Group();
            string groupName = GenerateGroupName(groupDict);
            // If no free name was found, no group is created and the entities stay ungrouped.
            if (string.IsNullOrWhiteSpace(groupName))
                return;
            // The group is registered in the dictionary and the transaction before any ids are
            // appended to it.
            groupDict.SetAt(groupName, newGroup);
            transaction.AddNewlyCreatedDBObject(newGroup, true);

            foreach (ObjectId rawLine in rawLines)
            {
                newGroup.Append(rawLine);
            }
        }

        /// <summary>
        /// Поиск имени для новой группы
        /// </summary>
        private string GenerateGroupName(DBDictionary groupDict)
        {
            int i = 0;
            while (i < 1_000_000)
            {
                // Names are tried in order *A0, *A1 and so on; if *A0 and *A1 exist, *A2 is
                // returned, and null is returned after 1,000,000 taken names.
                string name = $"*A{i}";
                if (!groupDict.Contains(name))
                    return name;
                i++;
            }
            
            return null;
        }

        /// <summary>
        /// Если направления кривых не совпадают - нужно перевернуть нижнюю кривую
        /// Вызывается в транзакции
        /// </summary>
        private void ReverseCurveIfNeeded(Curve topCurve, Curve bottomCurve)
        {
            var isSameDir = GeometryUtils.IsBothCurvesHaveSameDirection(topCurve, bottomCurve);

            // bottomCurve is changed in place, so the caller sees the reversed point order
            // afterwards.
            if (!isSameDir)
                bottomCurve.ReverseCurve();
        }

        /// <summary>
        /// Интерактивное редактирование положения предварительно построенных линий
        /// </summary>
        /// <param name="lineDatas">Существующие созданные данные для отрисовки линий объекта. Будет заменена измененными объектами</param>
        /// <returns></returns>
        private bool RequestEditing(List<LineData> lineDatas, Curve bottomCurve)
        {
            // Returns false only when this first pick fails; every later outcome returns true, so
            // the caller asks for another edit.
            string prompt = Language.GetItem("msg4");
            if (!SelectionUtils.GetPreviewLineFromUser(
                    _drawnPreviewForEditLines, prompt, _promptSettings.IsDotPreviewEditMode, out var firstPreviewEntity))
            {
                return false;
            }

            TransientUtils.CloneEntityToTransient(
                _activeTransient, 1, firstPreviewEntity);
            // Because the lists are aligned, this index also addresses lineDatas.
            var firstIndex = _drawnPreviewForEditLines.FindIndex(id => id == firstPreviewEntity);

            var secondPrompt = Language.GetItem("msg5");
            if (!SelectionUtils.GetPreviewLineFromUser(
                _drawnPreviewForEditLines, secondPrompt, _promptSettings.IsDotPreviewEditMode, out var secondPreviewEntity, firstIndex))
            {
                // A cancelled second pick changes nothing, but editing continues.
                return true;
            }

            var secondIndex = _drawnPreviewForEditLines.FindIndex(id => id == secondPreviewEntity);
            // The picked indices are sorted so that first is not greater than second; picks 7 then
            // 3 give the range 3..7.
            var swap = Math.Min(firstIndex, secondIndex);
            secondIndex = Math.Max(firstIndex, secondIndex);
            firstIndex = swap;

            // middleIndex is an offset from firstIndex; in dot mode it stays 1 and is not passed
            // to the jig.
            var middleIndex = 1;
            if (_promptSettings.IsDotPreviewEditMode)
            {
                // Dot mode widens the range by one line on each side, kept within the bounds of
                // the preview list so GetRange in DragPreviewJig stays valid.
                firstIndex = Math.Max(0, firstIndex - 1);
                secondIndex = Math.Min(_drawnPreviewForEditLines.Count - 1, secondIndex + 1);
            }
            else
            {
                var diff = secondIndex - firstIndex;
                // The range includes both picked lines, hence diff + 1; 3..7 covers five lines.
                var subList = _drawnPreviewForEditLines.GetRange(firstIndex, diff + 1);
                TransientUtils.CloneEntityToTransient(
                    _activeTransient, 1, subList.ToArray());

                if (!SelectionUtils.GetDrawnPreviewLineInRangeFromUser(
                        _drawnPreviewForEditLines, firstIndex, secondIndex, out ObjectId lineWithMiddlePoint))
                {
                    return true;
                }

                middleIndex = _drawnPreviewForEditLines.IndexOf(lineWithMiddlePoint) - firstIndex;
                TransientUtils.CloneEntityToTransient(
                    _activeTransient, 4, lineWithMiddlePoint);
            }

            DragPreviewJig(firstIndex, secondIndex, middleIndex, lineDatas, bottomCurve);
            return true;
        }

        private void DragPreviewJig(int firstIndex, int secondIndex, int middleIndex, List<LineData> lineDatas, Curve bottomCurve)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;

            // The old previews of the range are erased and their ids removed first, so the jig is
            // drawn without them.
            var diff = secondIndex - firstIndex;
            var linesForEdit = lineDatas.GetRange(firstIndex, diff + 1);
            var entitiesForRemove = _drawnPreviewForEditLines.GetRange(firstIndex, diff + 1);
            _drawnPreviewForEditLines.RemoveRange(firstIndex, diff + 1);
            EraseAndGraphicFlushEntities(entitiesForRemove);
            TransientUtils.EraseAllTransient(_activeTransient);

            Jig previewJig;
            if (_promptSettings.IsDotPreviewEditMode)
                previewJig = new PreviewAllToPointJig(bottomCurve, linesForEdit.Select(data => data.Clone()).ToList());
            else
                previewJig = new PreviewEvenDistributionJig(bottomCurve, linesForEdit.Select(data => data.Clone()).ToList(), middleIndex);

            var dragResult = editor.Drag(previewJig);

            // Only an accepted drag splices the edited data back into lineDatas at the same
            // position; otherwise the original data remains.
            if (dragResult.Status == PromptStatus.OK)
            {
                linesForEdit = ((PreviewJig)previewJig).LineDatas;
                lineDatas.RemoveRange(firstIndex, diff + 1);
                lineDatas.InsertRange(firstIndex, linesForEdit);
            }

            // New previews are drawn from either the edited or the original data and inserted at
            // firstIndex, which restores alignment with lineDatas.
            var newPreviewRaws = PatternDrawer.DrawPreviewLinesFromLineDatas(linesForEdit);
            _drawnPreviewForEditLines.InsertRange(firstIndex, newPreviewRaws);
        }

        private void EraseAndGraphicFlushEntities(List<ObjectId> ids)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            foreach (var id in ids)
            {
                // GetObject opens each id through the current top transaction, so this helper
                // needs one to be open.
                using (var entity = id.GetObject(OpenMode.ForWrite))
                {
                    entity.Erase();
                }
            }

            db.TransactionManager.QueueForGraphicsFlush();
        }
    }
}
