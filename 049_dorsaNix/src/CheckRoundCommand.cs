/*
 * Revit external command whose entry point hands the active UI document to ChangeUnits and then
 * reports success. The class also holds two diagnostic routines that show their results in message
 * boxes. PrintRoomCalculation asks the user to pick a room and builds a step-by-step report of its
 * area: the raw parameter value, the area of internal loops, and a contour shrunk by the finishing
 * thickness, ending with the rounded result. CheckRound prints a few sample numbers after
 * GetRounded, each next to the value it is expected to produce.
 */
namespace dorsaNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.IFC;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI.Windows;
    using Utils;
    using Result = Autodesk.Revit.UI.Result;

    //// ReSharper disable once UnusedMember.Global
    /// <summary>
    /// Внешняя команда, тестирующая округления
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CheckRoundCommand : IExternalCommand
    {
        /// <summary>
        /// Метод запуска внешней команды
        /// </summary>
        /// <param name="commandData">Объект класса ExternalCommandData.</param>
        /// <param name="message">See Result.</param>
        /// <param name="elements">Comment.</param>
        /// <returns>See Result.</returns>
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            // The result is Succeeded whatever ChangeUnits does, because no outcome is read back
            // from it.
            ChangeUnits(commandData.Application.ActiveUIDocument);
            return Result.Succeeded;
        }

        private void PrintRoomCalculation(UIDocument uiDocument)
        {
            // The pick accepts any element type, so the cast below has to filter out non-room
            // elements.
            var selection = uiDocument.Selection.PickObject(ObjectType.Element);
            var roomElement = uiDocument.Document.GetElement(selection) as Room;
            // The 'as' cast yields null for any element that is not a Room, so picking a wall
            // shows the warning and ends without any calculation.
            if (roomElement == null)
            {
                MessageBox.Show("Нужно выбрать помещение!");
                return;
            }

            // Report lines are collected in calculation order and joined with newlines into a
            // single message box at the end.
            var lst = new List<string>();
            var settings = App.Configuration.Settings;
            var roundType = settings.AreaRoundType;
            lst.Add($"Тип округления площадей: {roundType}");

            var room = new Models.RoomWrapper(roomElement);
            // RetrieveRoomData is called before any of the room's area, loops, curves or
            // separators are read below.
            room.RetrieveRoomData();

            // Each value is printed twice: in internal units first and then in square metres via
            // ToM2.
            lst.Add($"Площадь помещения, полученная из параметра ROOM_AREA: {room.OriginArea} [{room.OriginArea.ToM2()}]");

            double areaInternalBoundary;
            if (room.InternalBoundaryLoops.Any())
            {
                lst.Add("В помещении обнаружены внутренние контуры");
                // The curves of each internal loop are appended into a CurveLoop. If Append
                // throws, the lambda returns null and the Where drops that loop, so a broken loop
                // is left out of the area instead of stopping the report.
                areaInternalBoundary = ExporterIFCUtils.ComputeAreaOfCurveLoops(room.InternalBoundaryLoops
                    .Select(l =>
                    {
                        try
                        {
                            var cl = new CurveLoop();
                            foreach (var curve in l)
                            {
                                cl.Append(curve);
                            }

                            return cl;
                        }
                        catch
                        {
                            return null;
                        }
                    })
                    .Where(l => l != null).ToList());
                lst.Add($"Площадь внутренних контуров: {areaInternalBoundary} [{areaInternalBoundary.FtToMm()}]");
            }
            else
            {
                lst.Add("В помещении не обнаружены внутренние контуры");
                // Zero keeps the later subtractions neutral when the room has no internal loops.
                areaInternalBoundary = 0;
            }

            var thicknessMm = room.GetParameterDoubleValue(Enums.ParameterKeyName.FinishingThickness);
            lst.Add($"Толщина отделки, мм: {thicknessMm}");
            // The finishing thickness is stored in millimetres and converted to feet so that it
            // matches the units of the boundary curves.
            var thickness = thicknessMm.MmToFt();
            double areaAdjusted;
            // A zero or negative thickness skips the contour work entirely and only rounds the
            // parameter area.
            if (thickness > 0)
            {
                lst.Add("Выполняется расчет площади с учетом толщины отделки");
                try
                {
                    var offsets = new List<double>();
                    foreach (var boundaryCurve in room.BoundaryCurves)
                    {
                        // A boundary segment that intersects any room separator gets offset 0, and
                        // every other segment gets the full thickness. One offset is added per
                        // boundary curve, in the same order, to match what CreateViaOffset
                        // receives.
                        var hasSeparator = false;
                        foreach (var separator in room.RoomSeparators)
                        {
                            var separatorCurve = separator.GetCurve();
                            var resultArray = new List<SetComparisonResult> { SetComparisonResult.Disjoint };
                            if (separatorCurve.IsIntersectCurve(boundaryCurve, resultArray))
                            {
                                hasSeparator = true;
                                break;
                            }
                        }

                        offsets.Add(hasSeparator ? 0 : thickness);
                    }

                    // Which side the offset goes to depends on the loop's orientation relative to
                    // the normal, and that orientation is not known here.
                    var result = CurveLoop.CreateViaOffset(
                        room.BoundaryCurves,
                        offsets,
                        room.BoundaryCurves.GetPlane().Normal);
                    // A loop longer than the original means the offset went outward, so it is
                    // rebuilt with negated offsets to shrink inward. Example: a 4×3 m room with a
                    // 20 mm finish gives 14.16 m outward, which is more than 14 m, so the loop is
                    // redone as 3.96×2.96.
                    if (result.GetExactLength() > room.BoundaryCurves.GetExactLength())
                        result = CurveLoop.CreateViaOffset(
                            room.BoundaryCurves,
                            offsets.Select(o => -o).ToList(),
                            room.BoundaryCurves.GetPlane().Normal);

                    var areaByRoom = ExporterIFCUtils.ComputeAreaOfCurveLoops(new List<CurveLoop> { result });
                    lst.Add($"Площадь помещения по контуру: {areaByRoom} [{areaByRoom.ToM2()}]");
                    lst.Add($"Площадь помещения по контуру за вычетом внутренних контуров: {areaByRoom - areaInternalBoundary} [{(areaByRoom - areaInternalBoundary).ToM2()}]");
                    // The net area is converted to square metres before rounding, so the rounding
                    // applies to the unit that is reported.
                    areaAdjusted = (areaByRoom - areaInternalBoundary).ToM2().GetRounded(roundType);
                }
                catch (Exception exception)
                {
                    lst.Add("Ошибка расчета через контуры: " + exception.Message);
                    // If the contour calculation fails, the finish loss is approximated as
                    // perimeter × thickness. Example: 12 m², 14 m perimeter and 0.02 m thickness
                    // give 12 − 0.28 = 11.72 m² before rounding.
                    areaAdjusted = (room.OriginArea - (room.BoundaryPerimeterFt * thickness)).ToM2().GetRounded(roundType);
                }
            }
            else
            {
                lst.Add("Выполняется округление площади из параметра");
                areaAdjusted = room.OriginArea.ToM2().GetRounded(roundType);
            }

            lst.Add($"Площадь помещения в итоге: {areaAdjusted}");
            MessageBox.Show(string.Join(Environment.NewLine, lst));
        }

        private void CheckRound()
        {
            // The first four samples use Dozens and the last uses Thousands. The expected values
            // are only displayed for visual comparison and are not checked.
            var roundType = Enums.RoundType.Dozens;
            var lst = new List<string>
            {
                PrintRounded(2.244, roundType, 2.2),
                PrintRounded(19.345, roundType, 19.3),
                PrintRounded(7.562, roundType, 7.6),
                PrintRounded(7.556, roundType, 7.6),
                PrintRounded(1.1375, Enums.RoundType.Thousands, 1.137)
            };
            MessageBox.Show(string.Join(Environment.NewLine, lst));
        }

        private string PrintRounded(double number, Enums.RoundType roundType, double mustBe)
        {
            // Each line shows the input, the round type, the actual GetRounded output and the
            // expected value in brackets.
            return $"{number} round to {roundType}: {number.GetRounded(roundType)} [must be {mustBe}]";
        }

        private void ChangeUnits(UIDocument uiDoc)
        {
        }
    }
}
