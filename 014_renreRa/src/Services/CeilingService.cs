/*
 * Creates or refreshes finishing ceilings in each room, one per ceiling type item of the first
 * condition. For every room it first plans each valid item: a height from GetLevelOffset, loops
 * from GetCurveLoops, and a match against ceilings stored on the room. A matching ceiling whose
 * sketch EditeSketchService can edit is kept and updated in its own transaction. Otherwise a new
 * ceiling is queued, and the unusable old one is marked for deletion. One more transaction per
 * room then deletes old ceilings and creates the queued ones. Success messages are reported only
 * after that commit.
 */
namespace renreRa.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.IFC;
    using Enums;
    using Helpers;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Models;
    using RenbeRia;
    using RenbeRia.Utils;

    /// <summary>
    /// Сервис создания потолков чистовой отделки по контуру помещений
    /// </summary>
    public class CeilingService
    {
        /// <summary>
        /// Tolerance in feet for matching ceiling heights and for treating the boundary offset as
        /// zero.
        /// </summary>
        private const double Tolerance = 0.0001;
        private readonly ResultService _resultService;
        private readonly EditeSketchService _editeSketchService;
        private readonly BuildProgressService _buildProgressService;
        private readonly Document _doc;

        /// <summary>
        /// Initializes a new instance of the <see cref="CeilingService"/> class.
        /// </summary>
        /// <param name="resultService">Сервис результатов построения</param>
        /// <param name="editeSketchService">Сервис редактирования эскизов</param>
        /// <param name="buildProgressService">Отображение прогресса построения</param>
        public CeilingService(ResultService resultService, EditeSketchService editeSketchService, BuildProgressService buildProgressService)
        {
            _resultService = resultService;
            _editeSketchService = editeSketchService;
            _buildProgressService = buildProgressService;
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Создание потолков в помещениях. Потолок того же типа на той же высоте, созданный ранее, не создаётся
        /// заново: его эскиз обновляется по контуру помещения
        /// </summary>
        /// <param name="finishingBuildStep">Шаг построения чистовой отделки</param>
        /// <param name="rooms">Помещения</param>
        /// <param name="dataCache">Кэш данных</param>
        public void Create(FinishingBuildStepItem finishingBuildStep, IList<RoomWrapper> rooms, DataCache dataCache)
        {
            var configurationItem = finishingBuildStep.Configuration;
            // Only the first condition is used. With none, nothing is built and progress is not
            // stepped.
            var conditionItem = configurationItem.Conditions.FirstOrDefault();
            if (conditionItem == null)
                return;

            foreach (var roomWrapper in rooms)
            {
                _buildProgressService.Step();
                try
                {
                    var room = roomWrapper.Room;
                    // Ceilings stored on the room by earlier runs. They are matched below, and
                    // those left unmatched may be deleted.
                    var oldCeilingIds = room.GetElementIdsInExtStorage(BuildingElementType.Ceiling);
                    // processedIds keeps one old ceiling from being reused by two items.
                    // toDeleteIds holds old ceilings whose sketch could not be edited. toCreate
                    // queues the work for the creation transaction.
                    var processedIds = new List<ElementId>();
                    var toDeleteIds = new List<ElementId>();
                    var toCreate = new List<(CeilingTypeItem Item, CeilingType Type, double Offset, IList<CurveLoop> Loops)>();

                    foreach (var ceilingTypeItem in conditionItem.CeilingTypeItems)
                    {
                        // Invalid items, or types not found in the document, get a warning for
                        // this room and are skipped. The message is a generic one when the item
                        // has no type name.
                        var ceilingType = ceilingTypeItem.IsValid ? dataCache.GetCeilingType(_doc, ceilingTypeItem.CeilingTypeName) : null;
                        if (ceilingType == null)
                        {
                            _resultService.Add(
                                ceilingTypeItem.CeilingTypeName?.DisplayName == null
                                    ? Language.GetItem("msg3")
                                    : string.Format(Language.GetItem("msg4"), ceilingTypeItem.CeilingTypeName.DisplayName),
                                roomWrapper.Id.ToString(),
                                ResultItemType.Warning);
                            continue;
                        }

                        // Computed per item, since each item has its own offset origin, offsets
                        // and boundary inset (converted from mm).
                        var offset = GetLevelOffset(configurationItem, roomWrapper, ceilingTypeItem);
                        var curveLoops = GetCurveLoops(room, ceilingTypeItem.BoundaryOffset.MmToFt());

                        // ранее созданный потолок того же типа на той же высоте обновляется
                        var oldCeiling = oldCeilingIds
                            .Where(id => !processedIds.Contains(id))
                            .Select(id => _doc.GetElement(id))
                            .OfType<Ceiling>()
                            .FirstOrDefault(c => c.GetTypeId() == ceilingType.Id &&
                                                 Math.Abs(c.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM).AsDouble() - offset) < Tolerance);
                        // A match needs the same type id and a height within Tolerance. For
                        // example, if an item's height changes from 9.0 to 9.1 ft, the old ceiling
                        // no longer matches. A new one is queued, and the old one is deleted only
                        // when RemoveCreatedFinishingElements is set.
                        if (oldCeiling != null)
                        {
                            // потолок, эскиз которого нельзя изменить, создаётся заново
                            _editeSketchService.EditeSketch(oldCeiling.Id, oldCeiling.SketchId, curveLoops, out var shouldRecreate);
                            // EditeSketch is called outside this method's transactions. When no
                            // recreation is needed, the ceiling keeps its id and only its step id
                            // and parameters are refreshed.
                            if (!shouldRecreate)
                            {
                                processedIds.Add(oldCeiling.Id);
                                // This transaction commits on its own, so these updates stay even
                                // if the creation transaction for the room later rolls back.
                                using (var t = new Transaction(_doc, "Update ceiling"))
                                {
                                    t.Start();
                                    oldCeiling.SetStringValueInExtStorage("ModPlus_renreRa_StepId", finishingBuildStep.StepId);
                                    CopyParameterValueHelper.CopyParameterValues(room, oldCeiling, conditionItem.CeilingTypeParameterCopyRules, _resultService);
                                    CopyParameterValueHelper.SetParameterValues(oldCeiling, conditionItem.CeilingTypeParameterValueRules, _resultService);
                                    t.Commit();
                                }

                                continue;
                            }

                            // A ceiling that must be recreated is deleted in the creation
                            // transaction, and the item falls through to be queued.
                            toDeleteIds.Add(oldCeiling.Id);
                        }

                        toCreate.Add((ceilingTypeItem, ceilingType, offset, curveLoops));
                    }

                    // Failures go to FailureProcessor.Instance, modal handling is forced, and
                    // failures are cleared on rollback.
                    using (var t = new Transaction(_doc, "Create ceilings in room"))
                    {
                        var failureHandlingOptions = t.GetFailureHandlingOptions();
                        failureHandlingOptions.SetClearAfterRollback(true);
                        failureHandlingOptions.SetForcedModalHandling(true);
                        failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        t.SetFailureHandlingOptions(failureHandlingOptions);
                        t.Start();

                        // не использованные ранее созданные потолки удаляются
                        foreach (var oldCeilingId in oldCeilingIds.Where(id => toDeleteIds.Contains(id) ||
                                     (configurationItem.RemoveCreatedFinishingElements && !processedIds.Contains(id))))
                        {
                            // Ceilings marked for recreation are always deleted. When
                            // RemoveCreatedFinishingElements is set, every stored ceiling not
                            // reused above is deleted too. The id leaves the room's storage even
                            // when the element is already gone, which clears stale ids.
                            if (_doc.GetElement(oldCeilingId) != null)
                                _doc.Delete(oldCeilingId);
                            room.RemoveElementId(BuildingElementType.Ceiling, oldCeilingId);
                        }

                        // Messages are held back until commit so that a room which rolls back
                        // reports no success.
                        var messages = new List<string>();
                        foreach (var (_, ceilingType, offset, curveLoops) in toCreate)
                        {
                            // The ceiling is created on the room's level, and its height above
                            // that level is then set to the planned offset.
                            var ceiling = Ceiling.Create(_doc, curveLoops, ceilingType.Id, room.LevelId);
                            ceiling.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM).Set(offset);
                            // Two-way link: the room stores the ceiling, and the ceiling stores
                            // its parent room and step ids.
                            room.AddElementIdInExtStorage(BuildingElementType.Ceiling, ceiling.Id);
                            ceiling.SetElementIdInExtStorage("ModPlus_renreRa_ParentRoomId", room.Id);
                            ceiling.SetStringValueInExtStorage("ModPlus_renreRa_StepId", finishingBuildStep.StepId);
                            CopyParameterValueHelper.CopyParameterValues(room, ceiling, conditionItem.CeilingTypeParameterCopyRules, _resultService);
                            CopyParameterValueHelper.SetParameterValues(ceiling, conditionItem.CeilingTypeParameterValueRules, _resultService);
                            messages.Add(string.Format(Language.GetItem("msg5"), ceilingType.Name));
                        }

                        if (t.Commit() == TransactionStatus.Committed)
                        {
                            foreach (var message in messages)
                                _resultService.Add(message, roomWrapper.Id.ToString(), ResultItemType.SuccessfulCompleted);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // An exception skips the rest of this room. Sketch edits and update
                    // transactions already committed for it stay.
                    _resultService.Add(
                        Language.GetItem("msg6") + ": " + exception.Message,
                        roomWrapper.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Высота потолка над уровнем помещения: от уровня (или низа помещения) либо от верха помещения
        /// </summary>
        private static double GetLevelOffset(ConfigurationItem configurationItem, RoomWrapper roomWrapper, CeilingTypeItem ceilingTypeItem)
        {
            var room = roomWrapper.Room;
            // RoomTop applies only when the wrapper can give a top Z; otherwise the level branch
            // is used. Example: top Z 12 ft, level elevation 3 ft and TopOffset -100 mm give 9 -
            // 0.328 ≈ 8.672 ft. A missing level counts as elevation 0.
            if (ceilingTypeItem.OffsetOrigin == CeilingOffsetOrigin.RoomTop && roomWrapper.TryGetTopZ(out var topZ))
            {
                var levelElevation = (room.Document.GetElement(room.LevelId) as Level)?.Elevation ?? 0;
                return topZ - levelElevation + ceilingTypeItem.TopOffset.MmToFt();
            }

            // With IsBottomOffsetRoomLevel, LevelOffset alone is used. Otherwise the room's base
            // offset is added. For example, 2700 mm with a base offset of 0.5 ft gives 8.858 + 0.5
            // ≈ 9.358 ft.
            return configurationItem.IsBottomOffsetRoomLevel
                ? ceilingTypeItem.LevelOffset.MmToFt()
                : ceilingTypeItem.LevelOffset.MmToFt() + room.BaseOffset;
        }

        /// <summary>
        /// Контуры помещения по чистовой поверхности, смещённые внутрь на отступ от границы
        /// </summary>
        private static IList<CurveLoop> GetCurveLoops(Autodesk.Revit.DB.Architecture.Room room, double boundaryOffset)
        {
            // The boundary is read at finish faces through the IFC exporter utilities, and
            // collinear curves are merged so each straight edge is one curve before any offset.
            var curveLoops = GeometryHelper.MergeCollinearCurves(
                ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(room, GeometryOptions.OptionsByFinish, true));
            // An offset smaller than Tolerance returns the merged loops unshifted.
            if (Math.Abs(boundaryOffset) < Tolerance)
                return curveLoops;

            // внешний контур обходится против часовой стрелки, внутренние - по часовой, поэтому смещение влево
            // (отрицательное при нормали вверх) уводит от границы внутрь помещения для всех контуров
            return curveLoops
                .Select(loop => CurveLoop.CreateViaOffset(loop, -boundaryOffset, XYZ.BasisZ))
                .ToList();
        }
    }
}
