/*
 * Builds baseboards as walls of a chosen wall type along the straight wall boundaries of each
 * room, splitting each run around door openings. Create looks up the type once, then opens one
 * transaction per room. In it, it regenerates, refreshes the boundary segments, takes the bottom
 * height from GetBottomOffset, and creates one wall for every piece GetPartsOutsideDoors yields.
 * Each wall is linked both ways with its room through extensible storage and recorded on its
 * segment. Segments are added to the room's join list only after a successful commit. A failure in
 * one room is reported, and the loop moves on to the next room.
 */
namespace renreRa.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Helpers;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Models;
    using RenbeRia;
    using RenbeRia.Utils;

    /// <summary>
    /// Создание плинтусов (стен типа плинтуса) вдоль стен-границ помещений с разрывами в дверных проёмах, по одной
    /// транзакции на помещение
    /// </summary>
    public class BaseboardCreateService
    {
        private readonly ResultService _resultService;
        private readonly BuildProgressService _buildProgressService;
        /// <summary>
        /// Document of the active UI document, captured at construction. Every wall is created in
        /// this document, whichever document is active later.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseboardCreateService"/> class.
        /// </summary>
        /// <param name="resultService">Сервис результатов построения</param>
        /// <param name="buildProgressService">Отображение прогресса построения</param>
        public BaseboardCreateService(ResultService resultService, BuildProgressService buildProgressService)
        {
            _resultService = resultService;
            _buildProgressService = buildProgressService;
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Создать плинтусы в помещениях
        /// </summary>
        /// <param name="finishingBuildStep">Шаг построения чистовой отделки</param>
        /// <param name="rooms">Помещения</param>
        /// <param name="dataCache">Кэш данных</param>
        public void Create(FinishingBuildStepItem finishingBuildStep, IList<RoomWrapper> rooms, DataCache dataCache)
        {
            var configuration = finishingBuildStep.Configuration;
            // Only the first condition of the configuration is used. With no conditions the method
            // returns before the loop, so progress is never stepped.
            var conditionItem = configuration.Conditions.FirstOrDefault();
            if (conditionItem == null)
                return;
            var baseboard = conditionItem.SelectedBaseboard;
            // The type is resolved once for all rooms. If it is missing, one warning without a
            // room id is reported and no room is processed.
            var baseboardType = dataCache.GetWallType(_doc, baseboard.BaseboardTypeName);
            if (baseboardType == null)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("msg4"), baseboard.BaseboardTypeName?.DisplayName),
                    ResultItemType.Warning);
                return;
            }

            foreach (var room in rooms)
            {
                // Progress advances once per room before any work, so rooms that fail still count.
                _buildProgressService.Step();
                // Pairs made in this room's transaction. They reach the room's join list only if
                // the commit succeeds.
                var createdBaseboards = new List<(BoundarySegmentWrapper Segment, FinishingWallWrapper Baseboard)>();
                try
                {
                    using (var t = new Transaction(_doc, "Create baseboards in room"))
                    {
                        // During commit, failures go to FailureProcessor.Instance. Modal handling
                        // is forced, and failures are cleared after a rollback, so a room that
                        // rolls back leaves no pending failure messages.
                        var failureHandlingOptions = t.GetFailureHandlingOptions();
                        failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        failureHandlingOptions.SetClearAfterRollback(true);
                        failureHandlingOptions.SetForcedModalHandling(true);
                        t.SetFailureHandlingOptions(failureHandlingOptions);
                        t.Start();

                        // Regenerating first makes the boundary read next reflect earlier changes
                        // in this run, including those made for rooms handled before this one.
                        _doc.Regenerate();
                        room.UpdateBoundarySegments();
                        var bottomOffset = GetBottomOffset(configuration, room, baseboard);
                        foreach (var boundarySegment in room.BoundarySegments.SelectMany(s => s))
                        {
                            var baseElement = boundarySegment.BaseElements.FirstOrDefault();
                            // Only the first base element is checked. A segment is marked Skip and
                            // gets no baseboard when it is not a straight line, has no base
                            // element, its base is not a wall, the wall has a curtain grid, or the
                            // segment is shorter than the type width (feet). For example, with
                            // width 0.05 a 0.03 segment is skipped.
                            if (!(boundarySegment.Curve is Line segmentLine) ||
                                baseElement == null || baseElement.IsEmpty ||
                                !(baseElement.BaseElement is Wall baseWall) || baseWall.CurtainGrid != null ||
                                segmentLine.Length < baseboardType.Width)
                            {
                                boundarySegment.Skip = true;
                                continue;
                            }

                            foreach (var part in GetPartsOutsideDoors(segmentLine, baseWall))
                            {
                                // Each piece is shifted by half the type width relative to Z.
                                // Height is converted from mm to feet, bottomOffset is measured
                                // from the room's level, and the two false arguments create the
                                // wall unflipped and non-structural.
                                var baseboardWall = Wall.Create(
                                    _doc,
                                    part.CreateOffset(-baseboardType.Width / 2d, XYZ.BasisZ),
                                    baseboardType.Id,
                                    room.Room.LevelId,
                                    baseboard.Height.MmToFt(),
                                    bottomOffset,
                                    false,
                                    false);
                                // The ?. skips this step when the wall has no location-line
                                // parameter.
                                baseboardWall.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM)?.Set((int)WallLocationLine.FinishFaceInterior);
                                // Joins at both ends are disallowed so the pieces cut around doors
                                // are not joined to the walls they touch.
                                WallUtils.DisallowWallJoinAtEnd(baseboardWall, 0);
                                WallUtils.DisallowWallJoinAtEnd(baseboardWall, 1);

                                // The room lists the wall under Baseboard, and the wall stores its
                                // parent room id and the step id. These room lists are what the
                                // ceiling and data-transfer code also read.
                                room.Room.AddElementIdInExtStorage(BuildingElementType.Baseboard, baseboardWall.Id);
                                baseboardWall.SetElementIdInExtStorage("ModPlus_renreRa_ParentRoomId", room.Id);
                                baseboardWall.SetStringValueInExtStorage("ModPlus_renreRa_StepId", finishingBuildStep.StepId);
                                CopyParameterValueHelper.CopyParameterValues(room.Room, baseboardWall, conditionItem.BaseboardTypeParameterCopyRules, _resultService);
                                CopyParameterValueHelper.SetParameterValues(baseboardWall, conditionItem.BaseboardTypeParameterValueRules, _resultService);

                                // Transform.Identity is used because the wall lives in this
                                // document. The wrapper ties the new wall to its base wall and
                                // segment.
                                var wrapper = new FinishingWallWrapper(
                                    new WallWrapper(baseboardWall, Transform.Identity) { BaseOffsetRoom = room.Room.BaseOffset },
                                    baseWall,
                                    boundarySegment);
                                boundarySegment.CreateBaseboards.Add(wrapper);
                                createdBaseboards.Add((boundarySegment, wrapper));
                            }
                        }

                        // Trimming runs inside the same transaction, so its changes commit or roll
                        // back together with the baseboards.
                        RevitUtils.TrimEndWalls(room, true, _doc);

                        // Distinct keeps one join entry per segment. For example, a segment split
                        // by two doors into three walls gives three pairs but one entry. A room
                        // where every segment was skipped commits but gets no message.
                        if (t.Commit() == TransactionStatus.Committed)
                        {
                            room.BoundarySegmentsForJoinsBaseboards.AddRange(createdBaseboards.Select(b => b.Segment).Distinct());
                            if (createdBaseboards.Any())
                            {
                                _resultService.Add(
                                    string.Format(Language.GetItem("msg13"), baseboard.BaseboardTypeName.DisplayName),
                                    room.Id.ToString(),
                                    ResultItemType.SuccessfulCompleted);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // An exception ends only this room. Leaving the using block disposes the
                    // uncommitted transaction, which rolls it back, and an error is reported with
                    // the room id.
                    _resultService.Add(
                        $"{Language.GetItem("msg12")}: {exception.Message}",
                        room.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Смещение низа плинтуса от уровня: от уровня помещения (или его низа) либо от верха чистового пола помещения
        /// </summary>
        private double GetBottomOffset(ConfigurationItem configuration, RoomWrapper room, BaseboardTypeItem baseboard)
        {
            // roomBottom is 0 when offsets are taken from the level itself. Otherwise it is the
            // room's base offset.
            var roomBottom = configuration.IsBottomOffsetRoomLevel ? 0 : room.Room.BaseOffset;
            // With FromLevel the result is roomBottom alone, and baseboard.Offset is added only on
            // the floor branch below.
            if (baseboard.OffsetOrigin == BaseboardOffsetOrigin.FromLevel)
                return roomBottom;

            // верх чистового пола - наибольшая отметка созданных для помещения полов
            var floorTops = new[] { BuildingElementType.FloorUnderWalls, BuildingElementType.FloorAboveWalls, BuildingElementType.Floor }
                .SelectMany(room.Room.GetElementIdsInExtStorage)
                .Select(id => _doc.GetElement(id))
                .OfType<Floor>()
                .Select(f => f.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)?.AsDouble() ?? roomBottom)
                .ToList();
            // Ids that no longer resolve, or that are not floors, are dropped. A floor without the
            // height parameter counts as roomBottom. Example: floors at 0.10 and 0.15 ft with
            // Offset 10 mm give 0.15 + 0.0328 ≈ 0.183 ft. With no floors, the base is roomBottom.
            return (floorTops.Any() ? floorTops.Max() : roomBottom) + baseboard.Offset.MmToFt();
        }

        /// <summary>
        /// Части отрезка границы вне проёмов дверей, размещённых в стене-основании
        /// </summary>
        private IEnumerable<Line> GetPartsOutsideDoors(Line segmentLine, Wall baseWall)
        {
            // Positions are distances t in feet from the segment start along its unit direction,
            // from 0 to length.
            var start = segmentLine.GetEndPoint(0);
            var direction = segmentLine.Direction;
            var length = segmentLine.Length;
            // The inserts hosted by the base wall are read when enumeration starts, before any
            // wall is created for this segment. Each door with a point location becomes a cut from
            // t - width/2 to t + width/2. Cuts wholly outside 0..length are dropped, and the rest
            // are sorted by start.
            var cuts = baseWall.FindInserts(false, false, false, false)
                .Select(id => _doc.GetElement(id))
                .OfType<FamilyInstance>()
                .Where(fi => fi.Is(BuiltInCategory.OST_Doors) && fi.Location is LocationPoint)
                .Select(door =>
                {
                    var center = ((LocationPoint)door.Location).Point;
                    // The door centre is moved to the segment's Z before projecting, so only its
                    // plan position counts.
                    var t = (new XYZ(center.X, center.Y, start.Z) - start).DotProduct(direction);
                    // Width comes from the type's door width, then the type's family width, then
                    // the instance's door width. A door with none gives a zero-length cut, which
                    // splits the run at its centre without a gap.
                    var width = door.Symbol.get_Parameter(BuiltInParameter.DOOR_WIDTH)?.AsDouble() ??
                                door.Symbol.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM)?.AsDouble() ??
                                door.get_Parameter(BuiltInParameter.DOOR_WIDTH)?.AsDouble() ?? 0;
                    return (From: t - (width / 2), To: t + (width / 2));
                })
                .Where(c => c.To > 0 && c.From < length)
                .OrderBy(c => c.From)
                .ToList();

            // Example with length 10 and cuts [2,5] and [4,6]. It yields 0–2, from becomes 5, then
            // Math.Max makes it 6 with no piece between the overlapping cuts, and the tail yields
            // 6–10. A cut [-1,1] yields nothing and moves from to 1. A cut past the end pushes
            // from beyond length, so no tail is yielded. Pieces no longer than Tolerance are
            // dropped.
            var from = 0.0;
            foreach (var (cutFrom, cutTo) in cuts)
            {
                if (cutFrom - from > GeometryUtils.Tolerance)
                    yield return Line.CreateBound(start + (direction * from), start + (direction * cutFrom));
                from = Math.Max(from, cutTo);
            }

            if (length - from > GeometryUtils.Tolerance)
                yield return Line.CreateBound(start + (direction * from), start + (direction * length));
        }
    }
}
