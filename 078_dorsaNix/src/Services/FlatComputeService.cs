/*
 * Computes per-flat room data for a Revit model and writes it back into room parameters.
 * FillByMatrix assigns room type, area factor and finishing thickness from a name matrix, then
 * numbers the rooms, indexes them within each name, marks one tag room and stores the living-room
 * count. ComputeAreas then derives rounded and factored areas, sums them into the flat totals and
 * into per-level sums held in a ByLevelRoomData. SetType reads the living-room count and those
 * totals to pick a flat type, so it depends on both earlier steps.
 * CopyParametersFromTypicalFloorFlats instead copies already computed values from rooms of a
 * typical floor.
 */
namespace dorsaNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.IFC;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using Models;
    using Models.SettingsParts;
    using RenbeRia.Utils;
    using Utils;
    using RoomAreaType = Enums.SourceArea;

    /// <summary>
    /// Сервис расчётов по квартирам
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class FlatComputeService
    {
        /// <summary>
        /// Source of every switch read below: rounding types, numbering rules, area sources, tag
        /// conditions and by-level parameter mapping.
        /// </summary>
        private readonly Settings _settings;

        /// <summary>
        /// The settings object is held, not copied, so later changes to it affect the next call.
        /// </summary>
        public FlatComputeService(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// For each room, finds the room on this floor's typical floor that lies directly above or
        /// below it and copies its computed parameters; rooms with no match get a problem message
        /// on their flat.
        /// </summary>
        public void CopyParametersFromTypicalFloorFlats(List<Flat> flats, List<RoomWrapper> typicalFloorRooms, TypicalFloorTable typicalFloorTable)
        {
            foreach (var flat in flats)
            {
                foreach (var room in flat.GetRooms())
                {
                    try
                    {
                        // Vertical line through the room's location point, reaching 10000 internal
                        // units up and down, so it can cross room solids on the typical floor
                        // whatever that floor's elevation.
                        var line = Line.CreateBound(
                            room.Location.Point - (10000 * XYZ.BasisZ),
                            room.Location.Point + (10000 * XYZ.BasisZ));

                        // First throws if the table has no entry for the room's level, so every
                        // floor of the flats must be listed in the table.
                        var typicalFloorEntry = typicalFloorTable.Entries.First(e => room.Level.IsMatch(e.Floor));

                        var isFound = false;
                        foreach (var typicalFloorRoom in typicalFloorRooms)
                        {
                            // Only rooms placed on the typical floor mapped to this room's floor
                            // are candidates.
                            if (!typicalFloorRoom.Level.IsMatch(typicalFloorEntry.TypicalFloor))
                                continue;

                            // The first typical-floor room whose closed solid the line crosses is
                            // taken; later candidates are ignored because of the break below.
                            if (line.IsIntersectSolid(typicalFloorRoom.ClosedShellSolid))
                            {
                                isFound = true;
                                room.SetParameterValue(
                                    ParameterKeyName.FinishingThickness,
                                    typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.FinishingThickness));

                                room.RoomType = typicalFloorRoom.RoomType;
                                room.AreaFactor = typicalFloorRoom.AreaFactor;

                                // The room number goes to either the built-in number or the custom
                                // parameter, matching where NumberRooms writes it for the same
                                // setting.
                                if (_settings.UseBuiltinParameterForRoomNumber)
                                {
                                    room.SetParameterValue(BuiltInParameter.ROOM_NUMBER, typicalFloorRoom.GetParameterValueString(BuiltInParameter.ROOM_NUMBER));
                                }
                                else
                                {
                                    room.SetParameterValue(ParameterKeyName.RoomNumber, typicalFloorRoom.GetParameterValueString(ParameterKeyName.RoomNumber));
                                }

                                room.SetParameterValue(ParameterKeyName.RoomIndex, typicalFloorRoom.GetParameterValueString(ParameterKeyName.RoomIndex));
                                room.SetParameterValue(ParameterKeyName.FlatTag, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.FlatTag));
                                room.SetParameterValue(ParameterKeyName.LivingRoomsCount, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.LivingRoomsCount));
                                room.SetParameterValue(ParameterKeyName.RoundedArea, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.RoundedArea));
                                room.SetParameterValue(ParameterKeyName.AreaWithFactor, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.AreaWithFactor));
                                room.SetParameterValue(ParameterKeyName.LivingArea, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.LivingArea));
                                room.SetParameterValue(ParameterKeyName.FlatArea, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.FlatArea));
                                room.SetParameterValue(ParameterKeyName.TotalArea, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.TotalArea));
                                room.SetParameterValue(ParameterKeyName.TotalAreaWithoutFactor, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.TotalAreaWithoutFactor));
                                room.SetParameterValue(ParameterKeyName.UnheatedRoomsArea, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.UnheatedRoomsArea));
                                room.SetParameterValue(ParameterKeyName.UnheatedRoomsAreaWithFactor, typicalFloorRoom.GetParameterDoubleValue(ParameterKeyName.UnheatedRoomsAreaWithFactor));
                                room.SetParameterValue(ParameterKeyName.FlatType, typicalFloorRoom.GetParameterValueString(ParameterKeyName.FlatType));

                                break;
                            }
                        }

                        // Reported per room, so a flat can collect several such messages in one
                        // run.
                        if (!isFound)
                        {
                            flat.ProblemMessages.Add(new ProblemMessage(
                                $"{room.Id} - {string.Format(Language.GetItem("msg49"), typicalFloorEntry.TypicalFloor)}",
                                ProblemMessageType.FlatCompute));
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Заполнение полей квартиры согласно матрице
        /// </summary>
        /// <param name="flat">Квартира для заполнения полей</param>
        /// <param name="roomMatrix">Матрица наименований</param>
        public void FillByMatrix(Flat flat, ICollection<RoomMatrixEntry> roomMatrix)
        {
            // Counts living rooms across the whole flat; byLevelRoomData counts them per level for
            // the by-level parameters.
            var livingRoomsCount = 0;
            var byLevelRoomData = new ByLevelRoomData();
            foreach (var room in flat.GetRooms())
            {
                // The first matrix entry accepting the room name wins; rooms with no entry or an
                // invalid entry are reported and keep whatever type, factor and thickness they
                // already had.
                var matrixEntry = roomMatrix.FirstOrDefault(e => e.IsSuitableRoomName(room.Name));
                if (matrixEntry is null)
                {
                    flat.ProblemMessages.Add(new ProblemMessage(
                        string.Format(Language.GetItem("msg19"), room.Name),
                        ProblemMessageType.FlatCompute));
                    continue;
                }

                if (!matrixEntry.IsValid)
                {
                    flat.ProblemMessages.Add(new ProblemMessage(
                        string.Format(Language.GetItem("msg20"), room.Name),
                        ProblemMessageType.FlatCompute));
                    continue;
                }

                // Sort key for numbering: priority text followed by the name, compared ordinally,
                // so priority 1 rooms come before priority 2 and rooms of equal priority sort by
                // name, e.g. "1Hall" before "1Kitchen" before "2Bath".
                room.RoomNumberOrderValue = $"{matrixEntry.NumberingPriority}{room.Name}";
                room.SetParameterValue(ParameterKeyName.FinishingThickness, matrixEntry.FinishingThickness);

                room.RoomType = matrixEntry.RoomType;
                room.AreaFactor = matrixEntry.AreaFactor;

                if (matrixEntry.RoomType == RoomType.Living)
                {
                    livingRoomsCount++;
                    byLevelRoomData.Add(room.Level, ParameterKeyName.LivingRoomsCount, 1);
                }
                else
                {
                    // A zero is still added so the level gets an entry, which makes
                    // FillByLevelData write 0 to that level's target instead of leaving it
                    // untouched.
                    byLevelRoomData.Add(room.Level, ParameterKeyName.LivingRoomsCount, 0);
                }
            }

            var stringComparer = new OrdinalStringComparer();
            // With per-level reset, each level is numbered from 1 on its own, e.g. a two-level
            // flat gives 1..3 downstairs and 1..2 upstairs; otherwise the whole flat runs 1..5.
            if (flat.IsMultilevel && _settings.RoomNumberingSettings.ResetByLevel)
            {
                var roomsByLevel = flat.GetRooms().GroupBy(r => r.Level.Id);
                foreach (var levelRooms in roomsByLevel)
                {
                    NumberRooms(levelRooms.OrderBy(r => r.RoomNumberOrderValue, stringComparer));
                }
            }
            else
            {
                NumberRooms(flat.GetRooms().OrderBy(r => r.RoomNumberOrderValue, stringComparer));
            }

            // Спец обработка для нумерации по наименованию
            var roomsByClearName = flat.GetRooms().GroupBy(r => r.ClearName);
            // Rooms sharing a ClearName get indices 1, 2, 3… by area; in ascending mode areas 10,
            // 14 and 12 receive indices 1, 3 and 2.
            foreach (var roomNameGroup in roomsByClearName)
            {
                var index = 1;
                var orderedRooms = _settings.RoomIndexSetOrder == RoomIndexSetOrder.ComputedAreaAsc
                    ? roomNameGroup.OrderBy(r => r.OriginArea)
                    : roomNameGroup.OrderByDescending(r => r.OriginArea);

                foreach (var room in orderedRooms)
                {
                    room.SetParameterValue(ParameterKeyName.RoomIndex, index.ToString());
                    index++;
                }
            }

            // Отметка квартиры
            var isSet = false;
            // Rooms by area, largest first, so FirstOrDefault below picks the largest one; every
            // room's tag is cleared to 0 first so exactly one room ends up marked when the flat
            // has rooms.
            var rooms = flat.GetRooms().OrderByDescending(r => r.OriginArea).ToList();
            foreach (var room in rooms)
            {
                room.SetParameterValue(ParameterKeyName.FlatTag, 0d);
            }

            // Tags the largest room of the configured type, e.g. the largest living room; if the
            // flat has no room of that type, the fallback below tags the largest room overall.
            if (_settings.FlatTagSetCondition == FlatTagSetCondition.LargesAreaOfRoomType &&
                _settings.FlatTagSetConditionRoomType != RoomType.Undefined)
            {
                var room = rooms.FirstOrDefault(r => r.RoomType == _settings.FlatTagSetConditionRoomType);
                if (room is not null)
                {
                    room.SetParameterValue(ParameterKeyName.FlatTag, 1d);
                    isSet = true;
                }
            }

            if (!isSet)
                rooms.FirstOrDefault()?.SetParameterValue(ParameterKeyName.FlatTag, 1d);

            // The flat-wide count is written to every room, including rooms the matrix skipped,
            // and SetType later reads it from the first room.
            foreach (var room in flat.GetRooms())
            {
                room.SetParameterValue(ParameterKeyName.LivingRoomsCount, livingRoomsCount);
            }

            // Параметры по уровням
            ClearByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
            // Clearing runs over all mapped targets before any of them is filled, so a room whose
            // fill fails ends with a cleared value rather than an earlier one.
            FillByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
        }

        /// <summary>
        /// The compute areas.
        /// </summary>
        /// <param name="flat">
        /// The flat.
        /// </param>
        /// <param name="isAutoCalculation">
        /// Расчёт инициирован из редактирования значения числового параметра
        /// </param>
        /// <returns>
        /// Возвращает успешный результат расчета
        /// </returns>
        public bool ComputeAreas(Flat flat, bool isAutoCalculation = false)
        {
            // Checked before any room is touched, so a single untyped room leaves all area
            // parameters unchanged and the switch below never meets Undefined.
            if (flat.GetRooms().Any(r => r.RoomType == RoomType.Undefined))
            {
                flat.IsVisibleNoAreaCalculatedAlert = true;
                flat.ProblemMessages.Add(new ProblemMessage(Language.GetItem("msg39"), ProblemMessageType.FlatCompute));
                return false;
            }

            // Pairs each room with its finishing thickness in feet and the area to start from, so
            // every room is validated before any value is written.
            var collection = new List<(RoomWrapper Room, double FinishingThicknessFt, double SourceAreaFt)>();
            var errors = new List<string>();
            foreach (var room in flat.GetRooms())
            {
                // Refreshes the wrapper's cached geometry and values before they are read below.
                room.RetrieveRoomData();

                var finishingThicknessFt = room.GetParameterDoubleValue(ParameterKeyName.FinishingThickness)
                    .MmToFt();

                // With a finishing offset the geometric area is the start point; only rooms
                // without one take their area from the configured source parameter.
                if (finishingThicknessFt > 0)
                {
                    collection.Add((room, finishingThicknessFt, room.OriginArea));
                }
                else
                {
                    if (TryGetSourceArea(room, out double sourceAreaFt, out var problem))
                    {
                        collection.Add((room, finishingThicknessFt, sourceAreaFt));
                    }
                    else
                    {
                        // Errors are gathered for all rooms, so the user sees every failing room
                        // at once rather than only the first.
                        errors.Add(problem);
                    }
                }
            }

            if (errors.Any())
            {
                flat.IsVisibleNoAreaCalculatedAlert = true;
                foreach (var message in errors)
                    flat.ProblemMessages.Add(new ProblemMessage(message, ProblemMessageType.FlatCompute));

                // Only an automatic recalculation zeroes the stored areas on failure; a manual run
                // leaves previous values in place.
                if (isAutoCalculation)
                    ResetAreas(flat);

                return false;
            }

            var areaRoundType = _settings.AreaRoundType;
            var actualAreaWithFactorRoundType = _settings.ActualAreaWithFactorRoundType;
            var livingArea = 0.0;
            var flatArea = 0.0;
            var totalAreaWithFactor = 0.0;
            var totalArea = 0.0;
            var unheatedArea = 0.0;
            var unheatedAreaWithFactor = 0.0;
            var byLevelRoomData = new ByLevelRoomData();
            // Each room contributes to the flat sums and to per-level sums in byLevelRoomData;
            // both are rounded only after the loop.
            foreach (var (room, finishingThicknessFt, sourceAreaFt) in collection)
            {
                double roundedArea;
                // Area of the room's inner boundary loops; a loop that cannot be built into a
                // CurveLoop becomes null and is dropped, so it subtracts nothing. This value is
                // subtracted only in the offset branch.
                var holesArea = !room.InternalBoundaryLoops.Any()
                    ? 0
                    : ExporterIFCUtils.ComputeAreaOfCurveLoops(room.InternalBoundaryLoops
                        .Select(l =>
                        {
                            try
                            {
                                var loop = new CurveLoop();
                                foreach (var curve in l)
                                {
                                    loop.Append(curve);
                                }

                                return loop;
                            }
                            catch
                            {
                                return null;
                            }
                        })
                        .Where(l => l is not null)
                        .ToList());

                if (finishingThicknessFt > 0)
                {
                    try
                    {
                        // One offset per boundary curve: a curve lying on a room separator gets 0,
                        // since there is no finish to deduct there; every other curve is shifted
                        // by the finishing thickness.
                        var offsets = new List<double>();
                        foreach (var curve in room.BoundaryCurves)
                        {
                            var hasSeparator = false;
                            foreach (var roomSeparator in room.RoomSeparators)
                            {
                                if (roomSeparator.GetCurve().IsIntersectCurve(curve, new List<SetComparisonResult> { SetComparisonResult.Equal }))
                                {
                                    hasSeparator = true;
                                    break;
                                }
                            }

                            offsets.Add(hasSeparator ? 0 : finishingThicknessFt);
                        }

                        var newLoop = CurveLoop.CreateViaOffset(
                            room.BoundaryCurves,
                            offsets,
                            room.BoundaryCurves.GetPlane().Normal);

                        // The offset direction depends on the loop orientation; a longer result
                        // means it grew outward, so it is rebuilt with negated offsets to shrink
                        // inward instead.
                        if (newLoop.GetExactLength() > room.BoundaryCurves.GetExactLength())
                        {
                            newLoop = CurveLoop.CreateViaOffset(
                                room.BoundaryCurves,
                                offsets.Select(o => -o).ToList(),
                                room.BoundaryCurves.GetPlane().Normal);
                        }

                        var newArea = ExporterIFCUtils.ComputeAreaOfCurveLoops(new List<CurveLoop> { newLoop });

                        roundedArea = (newArea - holesArea).GetRoundedArea(areaRoundType);
                    }
                    catch
                    {
                        // If offsetting fails, area is approximated as perimeter times thickness
                        // removed from the original area, e.g. 200 ft², 60 ft perimeter, 0.1 ft
                        // thickness gives 194 ft² before rounding.
                        roundedArea = (room.OriginArea - (room.BoundaryPerimeterFt * finishingThicknessFt)).GetRoundedArea(areaRoundType);
                    }
                }
                else
                {
                    roundedArea = sourceAreaFt.GetRoundedArea(areaRoundType);
                }

                // roundedArea is in the same unit as sourceAreaFt.ToM2() below and is converted
                // back with ToFt2 before it is stored.
                room.SetParameterValue(ParameterKeyName.RoundedArea, roundedArea.ToFt2());

                // The factored area starts either from the already rounded area or from the
                // unrounded source area, then uses its own rounding type; e.g. 10.0 with factor
                // 0.3 gives 3.0.
                var areaWithFactor = _settings.SourceAreaForFactor == SourceAreaForFactor.RoundedArea
                    ? (roundedArea * room.AreaFactor).GetRounded(actualAreaWithFactorRoundType)
                    : (sourceAreaFt.ToM2() * room.AreaFactor).GetRounded(actualAreaWithFactorRoundType);

                room.SetParameterValue(ParameterKeyName.AreaWithFactor, areaWithFactor.ToFt2());

                switch (room.RoomType)
                {
                    case RoomType.Living:
                        // Living rooms count toward both the living area and the flat area; each
                        // sum takes the plain or factored area as its own setting says.
                        livingArea += _settings.ComputeAreaSettings.LivingArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor;

                        byLevelRoomData.Add(room.Level, ParameterKeyName.LivingArea,
                            _settings.ComputeAreaSettings.LivingArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor);

                        flatArea += _settings.ComputeAreaSettings.FlatArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor;

                        byLevelRoomData.Add(room.Level, ParameterKeyName.FlatArea,
                            _settings.ComputeAreaSettings.FlatArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor);
                        break;
                    case RoomType.NonLiving:
                        flatArea += _settings.ComputeAreaSettings.FlatArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor;

                        byLevelRoomData.Add(room.Level, ParameterKeyName.FlatArea,
                            _settings.ComputeAreaSettings.FlatArea == RoomAreaType.Square
                            ? roundedArea
                            : areaWithFactor);
                        break;
                    // Unheated rooms feed only the unheated sums, never living or flat area, but
                    // still reach the totals below.
                    case RoomType.Unheated:
                        unheatedArea += roundedArea;
                        byLevelRoomData.Add(room.Level, ParameterKeyName.UnheatedRoomsArea, roundedArea);

                        unheatedAreaWithFactor += areaWithFactor;
                        byLevelRoomData.Add(room.Level, ParameterKeyName.UnheatedRoomsAreaWithFactor, areaWithFactor);
                        break;
                    case RoomType.Undefined:
                    default:
                        throw new ArgumentOutOfRangeException(nameof(RoomType), $"Room type not set [{room.Id}]");
                }

                // Every room, whatever its type, adds to both totals: factored into TotalArea and
                // unfactored into TotalAreaWithoutFactor.
                totalAreaWithFactor += areaWithFactor;
                byLevelRoomData.Add(room.Level, ParameterKeyName.TotalArea, areaWithFactor);

                totalArea += roundedArea;
                byLevelRoomData.Add(room.Level, ParameterKeyName.TotalAreaWithoutFactor, roundedArea);
            }

            // Sums are rounded again because adding rounded values can leave floating-point
            // remainders; factored sums use the factored rounding type.
            livingArea = livingArea.GetRounded(areaRoundType);
            flatArea = flatArea.GetRounded(areaRoundType);
            totalAreaWithFactor = totalAreaWithFactor.GetRounded(actualAreaWithFactorRoundType);
            totalArea = totalArea.GetRounded(areaRoundType);
            unheatedArea = unheatedArea.GetRounded(areaRoundType);
            unheatedAreaWithFactor = unheatedAreaWithFactor.GetRounded(actualAreaWithFactorRoundType);

            flat.SetAreas(
                flatArea,
                livingArea,
                totalAreaWithFactor,
                totalArea,
                unheatedArea,
                unheatedAreaWithFactor,
                true);

            // The by-level parameters are rewritten only on success, from the sums gathered above.
            ClearByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
            FillByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
            return true;
        }

        /// <summary>
        /// Расчёт округлённой площади помещения
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <returns>Возвращает успешность расчета</returns>
        public bool ComputeRoundedArea(RoomWrapper room)
        {
            // Needs only the source area: finishing thickness and area factor play no part in this
            // single-room result.
            if (!TryGetSourceArea(room, out double sourceAreaFt, out var problem))
            {
                room.ProblemMessages.Add(new ProblemMessage(problem, ProblemMessageType.FlatCompute));
                return false;
            }

            var areaRoundType = _settings.AreaRoundType;
            var roundedAreaM2 = sourceAreaFt.ToM2().GetRounded(areaRoundType);
            room.SetParameterValue(ParameterKeyName.RoundedArea, roundedAreaM2.ToFt2());

            return true;
        }

        /// <summary>
        /// Gives a room's starting area in square feet, either the built-in room area or a
        /// user-chosen parameter; on failure it returns false with a localized message naming the
        /// room and parameter.
        /// </summary>
        private bool TryGetSourceArea(RoomWrapperLight room, out double areaFt, out string problem)
        {
            areaFt = 0;
            problem = null;
            var computeSettings = _settings.ComputeAreaSettings;

            // The built-in area is accepted without checks, so it can be zero.
            if (computeSettings.IsBuiltInRoomAreaParameter)
            {
                areaFt = room.OriginArea;
                return true;
            }

            var displayName = computeSettings.RoomAreaParameterDisplayName;
            var parameter = room.GetParameter(computeSettings.RoomAreaParameterIdentifier);
            if (parameter is null)
            {
                problem = string.Format(Language.GetItem("msg72"), room.Id, displayName);
                return false;
            }

            if (!parameter.IsAreaParameter())
            {
                problem = string.Format(Language.GetItem("msg73"), room.Id, displayName);
                return false;
            }

            var value = parameter.AsDouble();
            // Missing, non-finite or near-zero values count as empty, so an unfilled parameter is
            // reported instead of producing a zero area.
            if (!parameter.HasValue || double.IsNaN(value) || double.IsInfinity(value) || value <= 0.0001)
            {
                problem = string.Format(Language.GetItem("msg74"), room.Id, displayName);
                return false;
            }

            areaFt = value;
            return true;
        }

        /// <summary>
        /// Zeroes the room area parameters, the flat totals and every by-level target; each key
        /// gets 0 on each level so the fill step overwrites old values rather than skipping them.
        /// </summary>
        private void ResetAreas(Flat flat)
        {
            var byLevelRoomData = new ByLevelRoomData();
            foreach (var room in flat.GetRooms())
            {
                room.SetParameterValue(ParameterKeyName.RoundedArea, 0d);
                room.SetParameterValue(ParameterKeyName.AreaWithFactor, 0d);
                foreach (var parKey in new[]
                         {
                             ParameterKeyName.LivingArea,
                             ParameterKeyName.FlatArea,
                             ParameterKeyName.UnheatedRoomsArea,
                             ParameterKeyName.UnheatedRoomsAreaWithFactor,
                             ParameterKeyName.TotalArea,
                             ParameterKeyName.TotalAreaWithoutFactor
                         })
                {
                    byLevelRoomData.Add(room.Level, parKey, 0);
                }
            }

            flat.SetAreas(0, 0, 0, 0, 0, 0, true);

            // Параметры по уровням
            ClearByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
            FillByLevelData(flat, byLevelRoomData, _settings.FlatByLevelParametersSettings);
        }

        /// <summary>
        /// Установка типа квартиры
        /// </summary>
        /// <param name="flat">Квартира</param>
        /// <param name="flatTypes">Коллекция для типов квартир для определения на основе текущих параметров и исходных данных</param>
        public void SetType(Flat flat, ICollection<FlatTypeEntry> flatTypes)
        {
            // Reads purpose and living-room count from the first room only, so it needs at least
            // one room, and FillByMatrix must have stored the count on every room; First throws on
            // an empty flat.
            var room = flat.GetRooms().First();
            var functionalPurpose = room.FunctionalPurpose.ToUpper();

            if (string.IsNullOrEmpty(functionalPurpose))
            {
                flat.ProblemMessages.Add(new ProblemMessage(Language.GetItem("msg21"), ProblemMessageType.FlatCompute));
            }
            else
            {
                // The count is stored as a double, so the cast drops any fractional part.
                var count = (int)room.GetParameterDoubleValue(ParameterKeyName.LivingRoomsCount);
                var totalArea = _settings.FlatAreaTypeToDeterminateType;
                var type = string.Empty;
                // Entries are checked in order and each match overwrites type, so the last
                // matching entry wins; if none matches, the flat type becomes empty.
                foreach (var flatType in flatTypes)
                {
                    if (flatType.LivingRoomCount != count)
                        continue;

                    if (!flatType.IsValidContainRooms || !flatType.IsValidNonContainRooms)
                        continue;

                    // Which flat total the area limits are compared with comes from settings; any
                    // unlisted value falls back to FlatArea.
                    var sourceArea = totalArea switch
                    {
                        FlatAreaType.TotalAreaWithoutFactor => flat.TotalAreaWithoutFactor,
                        FlatAreaType.TotalArea => flat.TotalArea,
                        FlatAreaType.LivingArea => flat.LivingArea,
                        _ => flat.FlatArea
                    };

                    // A zero limit means no limit on that side, e.g. min 30 and max 0 rejects 28
                    // but accepts 45.
                    if (flatType.MinTotalArea != 0 && flatType.MaxTotalArea != 0
                        && (sourceArea < flatType.MinTotalArea || sourceArea > flatType.MaxTotalArea))
                    {
                        continue;
                    }

                    if (flatType.MinTotalArea != 0 && sourceArea < flatType.MinTotalArea)
                        continue;

                    if (flatType.MaxTotalArea != 0 && sourceArea > flatType.MaxTotalArea)
                        continue;

                    // Room presence rules: every required room and no forbidden room must hold
                    // before the entry is accepted.
                    if (!ContainRoomCondition.MatchContainRoomConditions(flat, flatType.ContainRooms))
                        continue;

                    if (!ContainRoomCondition.MatchNotContainRoomConditions(flat, flatType.NonContainRooms))
                        continue;

                    type = flatType.FlatType;
                }

                flat.FlatType = type;
            }
        }

        /// <summary>
        /// Builds the displayed number: a prefix or suffix taken from a room parameter gets its
        /// delimiter only when non-empty, while fixed ones are used as they are.
        /// </summary>
        private string GetFormattedNumber(RoomWrapper room, int number, RoomNumberingSettings settings)
        {
            var prefix = settings.Prefix;
            if (settings.PrefixFromParameter)
            {
                prefix = room.GetParameterValueString(settings.PrefixParameterName);
                if (!string.IsNullOrEmpty(prefix))
                    prefix += settings.PrefixDelimiter;
            }

            var suffix = settings.Suffix;
            if (settings.SuffixFromParameter)
            {
                suffix = room.GetParameterValueString(settings.SuffixParameterName);
                if (!string.IsNullOrEmpty(suffix))
                    suffix = settings.SuffixDelimiter + suffix;
            }

            // NumberLength 0 means no padding, 1 pads to two digits and 2 to three; e.g. prefix
            // parameter "A", delimiter ".", number 7, length 1 gives "A.07".
            var format = "{0:0}";
            if (settings.NumberLength == 1)
                format = "{0:00}";

            if (settings.NumberLength == 2)
                format = "{0:000}";

            return prefix + string.Format(format, number) + suffix;
        }

        /// <summary>
        /// For every parameter and level in the data, looks up the target parameter mapped to that
        /// level's ordinal and clears it on every room of the flat; per-room failures become room
        /// problem messages.
        /// </summary>
        private void ClearByLevelData(Flat flat, ByLevelRoomData byLevelRoomData, FlatByLevelParametersSettings settings)
        {
            var levelIds = GetLevelIdsByElevation(flat);
            foreach (var parameterPair in byLevelRoomData.GetData())
            {
                foreach (var keyValuePair in parameterPair.Value.OrderBy(l => l.Key.Elevation))
                {
                    // Ordinal of the level within the flat: levels at the lowest elevation get 1,
                    // the next 2, and so on; the mapping in settings is keyed by this ordinal.
                    var level = levelIds.IndexOf(keyValuePair.Key.Id) + 1;
                    var flatByLevelParameters = settings.FlatByLevelParameters.FirstOrDefault(p => p.Level == level);
                    var flatByLevelParameter = flatByLevelParameters?.Parameters.FirstOrDefault(p =>
                        p.SourceParameterKeyName == parameterPair.Key);

                    // Levels or parameters with no mapping, or a mapping without a target name,
                    // are skipped.
                    if (flatByLevelParameter is not null
                        && !string.IsNullOrEmpty(flatByLevelParameter.TargetParameterName))
                    {
                        foreach (var room in flat.GetRooms())
                        {
                            try
                            {
                                room.ClearByLevelParameter(
                                    flatByLevelParameter.TargetParameterName);
                            }
                            catch (Exception exception)
                            {
                                room.ProblemMessages.Add(new ProblemMessage(
                                    exception.Message,
                                    ProblemMessageType.FlatCompute));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids of the flat's levels by ascending elevation; a level's by-level ordinal is its index plus one.
        /// </summary>
        private static List<ElementId> GetLevelIdsByElevation(Flat flat)
        {
            return flat.GetRooms().Select(r => r.Level).DistinctBy(l => l.Id)
                .OrderBy(l => l.Elevation).Select(l => l.Id).ToList();
        }

        /// <summary>
        /// Writes each level's summed value into the target parameter mapped to that level's
        /// ordinal and parameter key; every room of the flat gets the value, not just rooms on that
        /// level.
        /// </summary>
        private void FillByLevelData(Flat flat, ByLevelRoomData byLevelRoomData, FlatByLevelParametersSettings settings)
        {
            var levelIds = GetLevelIdsByElevation(flat);
            foreach (var parameterPair in byLevelRoomData.GetData())
            {
                // Each level's value goes to its own target, so a two-level flat fills the level 1
                // and level 2 targets separately.
                foreach (var keyValuePair in parameterPair.Value.OrderBy(l => l.Key.Elevation))
                {
                    var level = levelIds.IndexOf(keyValuePair.Key.Id) + 1;
                    var flatByLevelParameters = settings.FlatByLevelParameters.FirstOrDefault(p => p.Level == level);
                    var flatByLevelParameter = flatByLevelParameters?.Parameters.FirstOrDefault(p =>
                        p.SourceParameterKeyName == parameterPair.Key);

                    if (flatByLevelParameter is not null
                        && !string.IsNullOrEmpty(flatByLevelParameter.TargetParameterName))
                    {
                        foreach (var room in flat.GetRooms())
                        {
                            try
                            {
                                room.SetByLevelParameterValue(
                                    flatByLevelParameter.TargetParameterName,
                                    keyValuePair.Value);
                            }
                            catch (Exception exception)
                            {
                                room.ProblemMessages.Add(new ProblemMessage(
                                    exception.Message,
                                    ProblemMessageType.FlatCompute));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Numbers start at 1 on each call, which is what resets the numbering per level when it is
        /// called once per level group.
        /// </summary>
        private void NumberRooms(IEnumerable<RoomWrapper> rooms)
        {
            var i = 1;
            foreach (var room in rooms)
            {
                room.SetRoomNumber(GetFormattedNumber(room, i, _settings.RoomNumberingSettings), _settings);
                i++;
            }
        }

        /// <summary>
        /// Per-parameter, per-level accumulator of summed values, used to fill the by-level
        /// parameters of a flat.
        /// </summary>
        private class ByLevelRoomData
        {
            /// <summary>
            /// Outer key is the parameter being summed, inner key the level; e.g. living rooms of
            /// 15 and 12 on one level give LivingArea 27 there.
            /// </summary>
            private readonly Dictionary<ParameterKeyName, Dictionary<LevelWrapper, double>> _data = [];

            public void Add(LevelWrapper level, ParameterKeyName parameter, double area)
            {
                if (!_data.TryGetValue(parameter, out var levelData))
                {
                    levelData = new Dictionary<LevelWrapper, double>();
                    _data.Add(parameter, levelData);
                }

                // The first Add for a level sets the value and later Adds sum into it, so adding 0
                // creates an entry without changing the total.
                if (!levelData.ContainsKey(level))
                {
                    levelData.Add(level, area);
                }
                else
                {
                    levelData[level] += area;
                }
            }

            /// <summary>
            /// Returns the live dictionary, not a copy, so changes by the caller show up in this
            /// object.
            /// </summary>
            public Dictionary<ParameterKeyName, Dictionary<LevelWrapper, double>> GetData()
            {
                return _data;
            }
        }
    }
}
