/*
 * Runs the interactive slope-pattern workflow in a loop. The user picks a top curve and a bottom
 * curve, and the bottom curve is reversed if its direction does not match the top. An optional
 * wipeout mask is built between the curves, the pattern algorithm produces line data, and preview
 * lines are drawn. The user may then reshape ranges of preview lines with a jig any number of
 * times, so the preview id list and the line data list are kept index-aligned. Finally the
 * previews are erased, the final geometry is drawn above the mask, optionally grouped, and the
 * cycle's transaction is committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlus_nanoCAD.Extensions;
using ModPlusAPI;
using solnoriaSlope.Enum;
using solnoriaSlope.Jigs;
using solnoriaSlope.Model;
using solnoriaSlope.PatternAlgorithm;
using solnoriaSlope.Settings;
using solnoriaSlope.Utils;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaSlope;

public class PatternCreator
{
    /// <summary>
    /// Temporary highlight entities for the current selection step; they are cleared after every
    /// edit and before the final drawing.
    /// </summary>
    private readonly List<Entity> _activeTransient = new List<Entity>();
    /// <summary>
    /// Preview line ids, where position i always matches lineDatas[i]; the edit methods depend on
    /// this alignment to turn a picked line into an index range.
    /// </summary>
    private readonly List<ObjectId> _drawnPreviewForEditLines = new List<ObjectId>();
    /// <summary>
    /// Set after each committed cycle and never reset by this class.
    /// </summary>
    public bool HaveAtLeastOnePatternBeenCreated;
    /// <summary>
    /// Read once when the object is built, so any later change to the settings object reference is
    /// not seen by this instance.
    /// </summary>
    private readonly NonConfigurationSettings _promptSettings = CurrentSettings.NonConfigurationSettings;

    /// <summary>
    /// Создает обозначения откоса между верхней и нижней кривыми, пока пользователь не отменит выбор
    /// </summary>
    /// <returns>Возвращает ложь, когда пользователь отменил выбор верхней кривой</returns>
    public bool CreateSlopePattern()
    {
        #region Устанавливаем базовые константы числа отступов и отображаем подкрашенный линии отступов

        Document document = Application.DocumentManager.MdiActiveDocument;
        Database acCurDb = document.Database;

        // Each pass through this loop draws one pattern. The loop only ends through the return
        // taken when the top-curve prompt is cancelled, so the method can only return false.
        while (true)
        {
            using (Transaction transaction = acCurDb.TransactionManager.StartTransaction())
            {
                // If the top curve is cancelled, the cycle is aborted and the whole command ends.
                if (!SelectionUtils.GetCurveFromUser(Language.GetItem("msg13"), out Curve topCurve))
                {
                    transaction.Abort();
                    return false;
                }

                TransientUtils.CloneEntityToTransient(_activeTransient, 1, topCurve);
                // If the bottom curve is cancelled, only this cycle is dropped: the highlight is
                // removed and the loop asks for a new top curve.
                if (!SelectionUtils.GetCurveFromUser(Language.GetItem("msg14"), out Curve bottomCurve))
                {
                    transaction.Abort();
                    TransientUtils.EraseAllTransient(_activeTransient);
                    continue;
                }

                // An optional undo mark at the start of each cycle, so that one undo step can
                // remove one drawn pattern.
                if (CurrentSettings.NonConfigurationSettings.IsUndoOnEveryDrawCycle)
                    acCurDb.StartUndoRecord();

                // Runs before both the mask and the algorithm, so both see curves that point the
                // same way.
                ReverseCurveIfNeeded(topCurve, bottomCurve);

                ObjectId maskId = ObjectId.Null;
                if (CurrentSettings.PatternSettings.MaskNeeded)
                    maskId = CreateMaskIfNeeded(topCurve, bottomCurve);
                ComplexPerpendicularPatternAlgorithm patternAlgorithm = new ComplexPerpendicularPatternAlgorithm();
                // The pattern step from the settings sets the spacing; the last argument, 3, is
                // passed to the algorithm unchanged.
                List<LineData> lineDatas = patternAlgorithm.Build(
                    topCurve,
                    bottomCurve,
                    CurrentSettings.PatternSettings.PatternStep,
                    3);

                List<ObjectId> previewLines = PatternDrawer.DrawPreviewLinesFromLineDatas(lineDatas);
                _drawnPreviewForEditLines.AddRange(previewLines);

                // RequestEditing returns false only when the first pick is cancelled, so the user
                // can edit as many ranges as they like and ends editing by cancelling.
                while (RequestEditing(lineDatas, bottomCurve))
                {
                    TransientUtils.EraseAllTransient(_activeTransient);
                }
                
                TransientUtils.EraseAllTransient(_activeTransient);
                // Previews must be erased before the final geometry is drawn, otherwise both sets
                // would remain in the drawing.
                EraseAndGraphicFlushEntities(_drawnPreviewForEditLines);

                List<ObjectId> rawLines = PatternDrawer.DrawFinalGeometry(lineDatas);

                if (maskId != ObjectId.Null)
                {
                    // Brings the pattern lines to the top of the draw order so the wipeout drawn
                    // earlier does not hide them; the mask id is added only after this, so the
                    // mask itself is not moved.
                    FixDrawOrder(rawLines);

                    rawLines.Add(maskId);
                }

                GroupPattern(rawLines);
                _drawnPreviewForEditLines.Clear();
                HaveAtLeastOnePatternBeenCreated = true;
                transaction.Commit();
            }
        }
        #endregion
    }

    /// <summary>
    /// Builds a wipeout whose outline runs along the top curve, back along the reversed bottom
    /// curve and then closes. For example, with a top line from (0,0) to (10,0) and a bottom line
    /// from (0,-5) to (10,-5), the outline is (0,0), (10,0), (10,-5), (0,-5), (0,0). It needs the
    /// cycle's open transaction.
    /// </summary>
    private ObjectId CreateMaskIfNeeded(Curve topCurve, Curve bottomCurve)
    {
        Wipeout wipeout = new Wipeout();

        List<Point2d> topCurvePoints = GeometryUtils.GetDefiningPointsFromCurve(topCurve);
        List<Point2d> bottomCurvePoints = GeometryUtils.GetDefiningPointsFromCurve(bottomCurve);
        bottomCurvePoints.Reverse();
        topCurvePoints.AddRange(bottomCurvePoints);
        // Repeats the first point so the boundary passed to the wipeout is closed.
        topCurvePoints.Add(topCurvePoints[0]);

        wipeout.SetFrom(new Point2dCollection(topCurvePoints.ToArray()), Vector3d.ZAxis);

        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        Transaction transaction = database.TransactionManager.TopTransaction;

        BlockTableRecord currentSpaceBtr =
            transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

        string layerName = CurrentSettings.PatternSettings.LayerName;
        // The layer is assigned only when moving to a set layer is enabled and the layer exists or
        // could be created; otherwise the wipeout keeps the current layer.
        bool assignLayer = CurrentSettings.PatternSettings.MoveToSetLayer &&
                           LayerUtils.TryConfirmOrCreateLayer(layerName);
        if (assignLayer)
            wipeout.Layer = layerName;

        currentSpaceBtr!.AppendEntity(wipeout);
        transaction.AddNewlyCreatedDBObject(wipeout, add: true);
        transaction.TransactionManager.QueueForGraphicsFlush();

        return wipeout.Id;
    }

    /// <summary>
    /// Moves the given entities to the top of the current space's draw order table inside the top
    /// transaction.
    /// </summary>
    private void FixDrawOrder(List<ObjectId> ids)
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        Transaction transaction = database.TransactionManager.TopTransaction;
        BlockTableRecord blockTableRecord =
            (BlockTableRecord)transaction.GetObject(database.CurrentSpaceId, OpenMode.ForRead);

        DrawOrderTable drawOrderTable =
            (DrawOrderTable)transaction.GetObject(blockTableRecord.DrawOrderTableId, OpenMode.ForWrite);

        ObjectIdCollection objectIdCollection = new ObjectIdCollection(ids.ToArray());
        drawOrderTable.MoveToTop(objectIdCollection);
    }

    /// <summary>
    /// Puts all the final entities, and the mask if there is one, into one new group unless
    /// grouping is turned off. If no free name is found, no group is made.
    /// </summary>
    private void GroupPattern(List<ObjectId> rawLines)
    {
        PatternGroupingType groupingType = CurrentSettings.PatternSettings.PatternGroupingType;
        if (groupingType == PatternGroupingType.None)
            return;

        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        Transaction transaction = database.TransactionManager.TopTransaction;
        DBDictionary groupDict = (DBDictionary)transaction.GetObject(database.GroupDictionaryId, OpenMode.ForWrite);

        Group group = new Group();
        string groupName = GenerateGroupName(groupDict);
        if (string.IsNullOrWhiteSpace(groupName))
            return;

        groupDict.SetAt(groupName, group);
        transaction.AddNewlyCreatedDBObject(group, add: true);

        foreach (ObjectId lineId in rawLines)
        {
            group.Append(lineId);
        }
    }

    /// <summary>
    /// Tries the names *A0, *A1, … in order and returns the first one that is not already in the
    /// group dictionary. It returns null after one million names are taken.
    /// </summary>
    private string GenerateGroupName(DBDictionary groupDict)
    {
        const string prefix = "*A";
        for (int i = 0; i < 1_000_000; i++)
        {
            string candidate = $"{prefix}{i}";

            if (!groupDict.Contains(candidate))
                return candidate;
        }

        return null;
    }

    /// <summary>
    /// Reverses only the bottom curve, so the top curve always sets the direction.
    /// </summary>
    private void ReverseCurveIfNeeded(Curve topCurve, Curve bottomCurve)
    {
        bool directionIsRight = GeometryUtils.IsBothCurvesHaveSameDirection(topCurve, bottomCurve);
        if (!directionIsRight)
            bottomCurve.ReverseCurve();
    }
    /// <summary>
    /// Просит редактирование у пользователя
    /// </summary>
    /// <param name="lineDatas">линия относительно которой необходимо просить редактирование</param>
    /// <param name="bottomCurve">Нижняя кривая</param>
    /// <returns>истина - пользователь сделал редактирование, ложь - пользователь отказался</returns>
    private bool RequestEditing(List<LineData> lineDatas, Curve bottomCurve)
    {
        #region Пользователь выбирает первую и последнюю линию, которые он хочет двигать

        // Flow: pick a first preview line, then a second. In normal mode a middle line within that
        // range is also picked, and then the jig is run. Cancelling the second pick or the middle
        // pick returns true, so the caller asks again from the first pick.
        string firstStepMessage = Language.GetItem("msg4");
        string secondStepMessage = Language.GetItem("msg5");
        if (!SelectionUtils.GetPreviewLineFromUser(
                _drawnPreviewForEditLines,
                firstStepMessage,
                _promptSettings.IsDotPreviewEditMode,
                out ObjectId firstPreviewEntity,
                -1))
            return false;

        TransientUtils.CloneEntityToTransient(_activeTransient, 1, firstPreviewEntity);
        int beginIndex = _drawnPreviewForEditLines.FindIndex(id => id == firstPreviewEntity);

        if (!SelectionUtils.GetPreviewLineFromUser(_drawnPreviewForEditLines,
                secondStepMessage,
                _promptSettings.IsDotPreviewEditMode,
                out ObjectId secondPreviewEntity, beginIndex))
            return true;

        int endIndex = _drawnPreviewForEditLines.FindIndex(id => id == secondPreviewEntity);
        // The two picks may come in either order, so they are sorted so that beginIndex is no
        // greater than endIndex.
        int computedFirstIndex = Math.Min(beginIndex, endIndex);
        endIndex = Math.Max(beginIndex, endIndex);
        beginIndex = computedFirstIndex;

        #endregion
        #region определяем индекс середины в зависимости от настроек режима редактирования

        // In normal mode this becomes the middle line's offset from beginIndex. For example, picks
        // at 3 and 8 with the middle at 5 give middleIndex 2. It is passed only to the
        // even-distribution jig.
        int middleIndex = 1;
        if (!_promptSettings.IsDotPreviewEditMode)
        {
            int delta = endIndex - beginIndex;
            // Highlights the whole chosen range, including both ends.
            List<ObjectId> ids = _drawnPreviewForEditLines.GetRange(beginIndex, delta + 1);
            TransientUtils.CloneEntityToTransient(_activeTransient, 1, ids.ToArray());

            if (!SelectionUtils.GetDrawnPreviewLineInRangeFromUser(_drawnPreviewForEditLines, beginIndex, endIndex,
                    out ObjectId middleLine))
                return true;

            middleIndex = _drawnPreviewForEditLines.IndexOf(middleLine) - beginIndex;

            TransientUtils.CloneEntityToTransient(_activeTransient, 4, middleLine);
        }
        else
        {
            // In point mode the range is widened by one line on each side before the jig runs.
            beginIndex--;
            endIndex++;
        }
        #endregion
        DragPreviewJig(beginIndex, endIndex, middleIndex, lineDatas, bottomCurve);
        return true;
    }

    /// <summary>
    /// Replaces the preview lines from firstIndex to secondIndex, inclusive, while the user drags.
    /// The jig works on clones, so lineDatas changes only if the drag ends with OK. New previews
    /// are drawn whether or not the drag was accepted, which puts the original lines back after a
    /// cancel and keeps the id list aligned with lineDatas.
    /// </summary>
    private void DragPreviewJig(int firstIndex,
        int secondIndex,
        int middleIndex,
        List<LineData> lineDatas,
        Curve bottomCurve)
    {
        #region Создаем прогоночный чертеж

        Document doc = Application.DocumentManager.MdiActiveDocument;
        Editor editor = doc.Editor;

        //формируем массив хранящий только редактируемые линии, получаем список передвигаемых линий
        int editableCount = secondIndex - firstIndex;
        // editableCount + 1 because both end indexes are included. For example, indexes 2 to 5
        // give four lines.
        List<LineData> editableLineDatas = lineDatas.GetRange(firstIndex, editableCount + 1);
        List<ObjectId> movingLines = _drawnPreviewForEditLines.GetRange(firstIndex, editableCount + 1);
        // The ids are removed here and reinserted at the same position after the drag, so the
        // indexes of the other lines do not shift.
        _drawnPreviewForEditLines.RemoveRange(firstIndex, editableCount + 1);

        EraseAndGraphicFlushEntities(movingLines);
        TransientUtils.EraseAllTransient(_activeTransient);

        Jig jig = _promptSettings.IsDotPreviewEditMode
            ? new PreviewAllToPointJig(bottomCurve,
                editableLineDatas.Select(data => data.Clone()).ToList())
            : new PreviewEvenDistributionJig(bottomCurve,
                editableLineDatas.Select(data => data.Clone()).ToList(),
                middleIndex);

        PromptResult promptResult = editor.Drag(jig);

        //вставляем перетащенные линии

        if (promptResult.Status == PromptStatus.OK)
        {
            editableLineDatas = ((PreviewJig)jig).LineDatas;
            lineDatas.RemoveRange(firstIndex, editableCount + 1);
            lineDatas.InsertRange(firstIndex, editableLineDatas);
        }

        List<ObjectId> newLineIds = PatternDrawer.DrawPreviewLinesFromLineDatas(editableLineDatas);
        _drawnPreviewForEditLines.InsertRange(firstIndex, newLineIds);

        #endregion
    }

    /// <summary>
    /// Opens each id for write through its own open path, erases it and disposes the object. It
    /// then flushes graphics and regenerates so the erased previews disappear at once.
    /// </summary>
    private void EraseAndGraphicFlushEntities(List<ObjectId> ids)
    {
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        Editor editor = doc.Editor;

        foreach (ObjectId objectId in ids)
        {
            DBObject obj = objectId.GetObject(OpenMode.ForWrite);
            obj.Erase();
            obj.Dispose();
        }

        database.TransactionManager.QueueForGraphicsFlush();
        editor.Regen();
    }
}
