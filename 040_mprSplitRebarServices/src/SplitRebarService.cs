/*
 * Splits straight Revit rebar sets into several shorter sets inside one transaction. The split
 * settings choose how the bar is cut: by exact length, by maximum length or by count. The connect
 * settings choose the joint: butt gap, mechanical coupler, overlap or curved rods. Split asks
 * GetSplitLines for the piece axes and creates one bar per piece with GetNewRebar. It then copies
 * layout, extensible storage, parameters and per-view display state from the source, can add an
 * offset spread set per piece, joins consecutive pieces with couplers, and deletes the source.
 * Per-bar failures are collected and shown at the end; cancelling from the progress window rolls
 * back every bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using mprSplitRebar.Contexts;
using mprSplitRebar.Contexts.ConnectMethod;
using mprSplitRebar.Contexts.SplitMethod;
using mprSplitRebar.Enums;
using mprSplitRebar.Views;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Utils;

namespace mprSplitRebar.Services
{
    public class SplitRebarService
    {
        /// <summary>
        /// Used for the active document in Split and for the short curve tolerance in
        /// GetSplitLines.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// The context objects themselves are kept, so the chosen split and connect methods are
        /// read at each use rather than fixed at construction.
        /// </summary>
        private readonly SplitMethodContext _splitMethod;
        private readonly ConnectMethodContext _connectMethod;
        private readonly SpreadContext _spreadContext;

        /// <summary>
        /// Takes its settings from mainContext; no document work happens until Split is called.
        /// </summary>
        public SplitRebarService(MainContext mainContext)
        {
            _uiApplication = ModPlus.UiApplication;
            _splitMethod = mainContext.SplitMethod;
            _connectMethod = mainContext.ConnectMethod;
            _spreadContext = mainContext.SpreadContext;
        }

        /// <summary>
        /// Each bar is handled on its own inside the shared transaction. A failure is recorded
        /// against that bar's id and processing moves on to the next bar.
        /// </summary>
        public void Split(List<Rebar> rebars)
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            // Collected once before anything is created. A shape missing from this list in
            // GetNewRebar must have been added during this run.
            var allRebarShapes = ElementCollectorService.GetAllRebarShapes(doc);

            var resultService = new ResultService();

            ProgressWindow progressWindowWindow = null;
            // A progress window is shown only when more than one bar is being split.
            if (rebars.Count > 1)
            {
                // ShowModal blocks its thread, so the window runs on its own thread. The event
                // holds this thread until the window object exists, so the null-conditional calls
                // below reach a live window rather than null.
                var windowCreated = new ManualResetEventSlim(false);
                var thread = new Thread(() =>
                {
                    progressWindowWindow = new ProgressWindow { ProgressBar = { Maximum = rebars.Count } };
                    windowCreated.Set();
                    ModPlus.ShowModal(progressWindowWindow);
                });
                // WPF windows need a single-threaded apartment. A background thread does not keep
                // the process alive if the window is never closed.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                windowCreated.Wait();
            }

            // One transaction covers all bars, so the whole run commits or rolls back as a unit.
            using (var t = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                t.Start();

                WarningSwallower.Set(t);

                var progressValue = 0;
                var isNeedCancel = false;
                foreach (var sourceRebar in rebars)
                {
                    // The window belongs to the other thread, so updates go through its
                    // dispatcher. The counter is raised before work starts, so the first of five
                    // bars shows "1/5".
                    progressWindowWindow?.Dispatcher.Invoke(() => progressWindowWindow.ProgressBar.Value = ++progressValue);
                    progressWindowWindow?.Dispatcher.Invoke(() => progressWindowWindow.TbProgress.Text = $@"{progressValue}/{rebars.Count}");
                    // Cancellation is checked only between bars; a bar already in progress is
                    // finished first.
                    isNeedCancel = progressWindowWindow?.NeedCancel ?? false;
                    if (isNeedCancel)
                        break;

                    try
                    {
                        var normal = sourceRebar.GetShapeDrivenAccessor().Normal;
                        // Takes the centerline of bar position 0 with hooks and bend radii
                        // suppressed. Only the first curve is used, and it must be a Line;
                        // anything else is reported as an error and the bar is left alone.
                        if (!(sourceRebar.GetCenterlineCurves(true, true, true,
                            MultiplanarOption.IncludeAllMultiplanarCurves, 0).FirstOrDefault() is Line line))
                        {
                            resultService.Add(
                                Language.GetItem("m1"),
                                sourceRebar.Id.ToString(),
                                ResultItemType.Error);
                            continue;
                        }

                        // mechanical connector
                        FamilySymbol couplerType = null;
                        var connectMethod = _connectMethod.ConnectMethod;
                        var mechanicalConnect = connectMethod as MechanicalConnect;
                        if (mechanicalConnect != null)
                        {
                            // Couplers are matched by the string "FamilyName. Name" against the
                            // configured coupler. The first match wins.
                            couplerType = ElementCollectorService.GetCouplerTypes(doc)
                                .FirstOrDefault(symbol => symbol.FamilyName + ". " + symbol.Name == mechanicalConnect.Coupler);
                        }

                        // When a coupler type is found, the gap between bar ends inside it becomes
                        // the spacing between pieces.
                        var splitLines = couplerType == null
                            ? GetSplitLines(line).ToList()
                            : GetSplitLines(line, GetCouplerGapLength(couplerType)).ToList();

                        // No lines means every planned piece was shorter than the short curve
                        // tolerance.
                        if (splitLines.Count == 0)
                        {
                            resultService.Add(
                                Language.GetItem("m2"),
                                sourceRebar.Id.ToString(),
                                ResultItemType.Error);
                            continue;
                        }

                        // A single line means the bar is not longer than the target length, or
                        // only one piece was requested, so there is nothing to split.
                        if (splitLines.Count == 1)
                        {
                            resultService.Add(
                                Language.GetItem("m3"),
                                sourceRebar.Id.ToString(),
                                ResultItemType.NotSupported);
                            continue;
                        }

                        var allViews = ElementCollectorService.GetAllViews(doc).ToList();

                        // Keyed by the source's IncludeFirstBar. Since this holds one source bar,
                        // it has at most one key, listing every new minimum-clear-spacing set.
                        var couplerInfoList = new Dictionary<bool, List<Rebar>>();

                        // These values are read from the source before the loop because the source
                        // is deleted after all pieces exist.
                        var rebarShape = (RebarShape)doc.GetElement(sourceRebar.GetShapeId());
                        var rebarBarType = (RebarBarType)doc.GetElement(sourceRebar.GetTypeId());
                        var diameter = rebarBarType.GetDiameter(DiameterType.Barrel);
                        var startHook = doc.GetElement(sourceRebar.GetHookTypeId(0)) as RebarHookType;
                        var startHookOrientation = sourceRebar.GetHookOrientation(0);
                        var endHook = doc.GetElement(sourceRebar.GetHookTypeId(1)) as RebarHookType;
                        var endHookOrientation = sourceRebar.GetHookOrientation(1);
                        var host = doc.GetElement(sourceRebar.GetHostId());

                        // Spread step from the settings, passed through MmToFt so it can be
                        // compared with line lengths.
                        var maxSpreadStep = _spreadContext.Step.MmToFt();
                        Rebar previousNewRebar = null;
                        Rebar previousNewRebarWithSpread = null;

                        for (var index = 0; index < splitLines.Count; index++)
                        {
                            var splitLine = splitLines[index];

                            // For overlap joints, odd-numbered pieces are shifted sideways by one
                            // bar diameter so the overlapping ends sit beside each other rather
                            // than on one axis. With four pieces, indexes 1 and 3 move and 0 and 2
                            // stay. A RodsOffset of 0 shifts along the set normal; any other value
                            // shifts perpendicular to both normal and bar axis.
                            if (index % 2 != 0
                                && _connectMethod.ConnectMethod is OverlapConnectMethod overlapConnectMethod)
                            {
                                var transform = (int)overlapConnectMethod.RodsOffset == 0
                                    ? Transform.CreateTranslation(normal * diameter)
                                    : Transform.CreateTranslation(normal.CrossProduct(splitLine.Direction) * diameter);
                                splitLine = (Line)splitLine.CreateTransformed(transform);
                            }

                            // A null result skips this piece with no error entry, and the
                            // previous-piece references below stay on the last piece that was
                            // made.
                            var newRebar = GetNewRebar(splitLine, index);
                            if (newRebar == null)
                                continue;

                            // spread
                            Rebar newRebarWithSpread = null;
                            double spreadFactor = 1;
                            // The spread set is built only when spread is on, the source has more
                            // than one bar and the piece is longer than the step. The main piece
                            // was already created from the unchanged line.
                            if (_spreadContext.SpreadIsOn && sourceRebar.Quantity > 1 && splitLine.Length > maxSpreadStep)
                            {
                                // These edits, plus the backward move below, shift every joint of
                                // the spread set one step toward the start. With pieces 0–1000,
                                // 1000–2000, 2000–3000 and step 300, the spread pieces become
                                // 0–700, 700–1700 and 1700–3000. The last piece is first extended
                                // to 3300 and then moved back.
                                if (index == 0)
                                {
                                    splitLine = Line.CreateBound(
                                        splitLine.GetEndPoint(0),
                                        splitLine.GetEndPoint(1) - splitLine.Direction * maxSpreadStep);
                                }
                                else if (index == splitLines.Count - 1)
                                {
                                    splitLine = Line.CreateBound(
                                        splitLine.GetEndPoint(0),
                                        splitLine.GetEndPoint(1) + splitLine.Direction * maxSpreadStep);
                                }

                                newRebarWithSpread = GetNewRebar(splitLine, index);
                                if (newRebarWithSpread != null)
                                {
                                    // With factor 2, SetLayout doubles the spacing and roughly
                                    // halves the count for both sets, so their bars alternate. If
                                    // the spread bar cannot be made, the main set keeps factor 1
                                    // and the full count.
                                    spreadFactor = 2;
                                    // The spread set is offset by one source spacing to the side
                                    // where the source's bars lie.
                                    ElementTransformUtils.MoveElement(
                                        doc,
                                        newRebarWithSpread.Id,
                                        sourceRebar.GetShapeDrivenAccessor().BarsOnNormalSide
                                            ? normal * sourceRebar.MaxSpacing
                                            : normal.Negate() * sourceRebar.MaxSpacing);

                                    // The upper bound always holds here, so every piece after the
                                    // first is moved back by the step.
                                    if (index > 0 && index < splitLines.Count)
                                    {
                                        ElementTransformUtils.MoveElement(
                                            doc,
                                            newRebarWithSpread.Id,
                                            splitLine.Direction.Negate() * maxSpreadStep);
                                    }

                                    // The spread set rounds its count down and shortens its
                                    // distribution path by one doubled spacing, because it starts
                                    // one spacing further along.
                                    SetLayout(sourceRebar, newRebarWithSpread, spreadFactor, true);
                                    CopyExtData(sourceRebar, newRebarWithSpread);
                                    CopyParameters(sourceRebar, newRebarWithSpread);
                                    CopyPresentationMode(sourceRebar, newRebarWithSpread, allViews);
                                    CopyUnobscuredState(sourceRebar, newRebarWithSpread, allViews);
                                }
                            }


                            // The main set rounds its count to nearest, so 7 source bars split as
                            // 4 main plus 3 spread.
                            SetLayout(sourceRebar, newRebar, spreadFactor, false);
                            CopyExtData(sourceRebar, newRebar);
                            CopyParameters(sourceRebar, newRebar);
                            CopyPresentationMode(sourceRebar, newRebar, allViews);
                            CopyUnobscuredState(sourceRebar, newRebar, allViews);

                            // mechanical connect
                            if (couplerType != null)
                            {
                                // Couplers join only consecutive pieces of the same set. The
                                // spread set is joined only when both its pieces exist.
                                if (previousNewRebar != null)
                                    SetRebarCoupler(previousNewRebar, newRebar);
                                if (previousNewRebarWithSpread != null && newRebarWithSpread != null)
                                    SetRebarCoupler(previousNewRebarWithSpread, newRebarWithSpread);
                            }

                            previousNewRebar = newRebar;
                            previousNewRebarWithSpread = newRebarWithSpread;

                            // Minimum-clear-spacing sets are recorded so IncludeFirstBar can be
                            // set again after the source is deleted.
                            if (sourceRebar.LayoutRule == RebarLayoutRule.MinimumClearSpacing)
                            {
                                if (couplerInfoList.TryGetValue(sourceRebar.IncludeFirstBar, out var list))
                                {
                                    list.Add(newRebar);
                                    if (newRebarWithSpread != null)
                                        list.Add(newRebarWithSpread);
                                }
                                else
                                {
                                    var list1 = new List<Rebar> { newRebar };
                                    if (newRebarWithSpread != null)
                                        list1.Add(newRebarWithSpread);
                                    couplerInfoList.Add(sourceRebar.IncludeFirstBar, list1);
                                }
                            }
                        }

                        // If an exception is thrown before this point, the source and any pieces
                        // already made stay in the transaction. The outer catch only records the
                        // error.
                        doc.Delete(sourceRebar.Id);

                        if (couplerInfoList.Any())
                        {
                            // прописываем IncludeFirstBar для ArrayWithMinSpacingElement
                            using (var subTransaction = new SubTransaction(doc))
                            {
                                subTransaction.Start();
                                foreach (var couplerInfo in couplerInfoList)
                                {
                                    foreach (var rebar in couplerInfo.Value)
                                    {
                                        rebar.IncludeFirstBar = couplerInfo.Key;
                                    }
                                }
                                subTransaction.Commit();
                            }
                        }

                        // Local function that closes over the source's shape, bar type, hooks,
                        // host and normal, and over the piece count, to build one piece along
                        // rebarLine.
                        Rebar GetNewRebar(Line rebarLine, int lineIndex)
                        {
                            Rebar createdRebar;
                            // Every piece except the last is built as a bent bar; only the first
                            // one gets the start hook. The last piece is a plain straight bar.
                            if (_connectMethod.ConnectMethod is CurvedRodsConnectMethod curvedRodsConnectMethod
                                && lineIndex != splitLines.Count - 1)
                            {
                                createdRebar = Rebar.CreateFromCurves(
                                    doc,
                                    rebarShape.RebarStyle,
                                    rebarBarType,
                                    lineIndex == 0 ? startHook : null,
                                    null,
                                    host,
                                    normal,
                                    GetCurvedRodCurves(rebarLine, normal, diameter),
                                    startHookOrientation,
                                    endHookOrientation,
                                    true,
                                    true);

                                // Revit picks or creates a shape for the curves. When a named
                                // shape is configured and differs, it is applied, and the
                                // auto-created shape is deleted unless it was in the model before.
                                // Failures here are ignored, so the bar keeps the automatic shape.
                                if (!string.IsNullOrEmpty(curvedRodsConnectMethod.RebarShapeName))
                                {
                                    var createdShapeId = createdRebar.GetShapeId();
                                    var createdShape = (RebarShape)doc.GetElement(createdShapeId);
                                    var requiredShape = allRebarShapes
                                        .FirstOrDefault(s => s.Name == curvedRodsConnectMethod.RebarShapeName);
                                    if (requiredShape != null && requiredShape.Name != createdShape.Name)
                                    {
                                        try
                                        {
                                            createdRebar.GetShapeDrivenAccessor().SetRebarShapeId(requiredShape.Id);
                                            if (allRebarShapes.All(s => s.Id != createdShapeId))
                                                doc.Delete(createdShapeId);
                                        }
                                        catch
                                        {
                                            // ignore
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Straight pieces reuse the source's shape. The start hook goes
                                // only on the first piece and the end hook only on the last, so
                                // inner joints have no hooks.
                                createdRebar = Rebar.CreateFromCurvesAndShape(
                                    doc,
                                    rebarShape,
                                    rebarBarType,
                                    lineIndex == 0 ? startHook : null,
                                    lineIndex == splitLines.Count - 1 ? endHook : null,
                                    host,
                                    normal,
                                    new List<Curve> { rebarLine },
                                    startHookOrientation,
                                    endHookOrientation);
                            }

                            return createdRebar;
                        }

                        // Joins end 1 of the earlier piece to end 0 of the later piece with the
                        // selected coupler type.
                        void SetRebarCoupler(Rebar previousRebar, Rebar nextRebar)
                        {
                            try
                            {
                                var previousData = RebarReinforcementData.Create(previousRebar.Id, 1);
                                var nextData = RebarReinforcementData.Create(nextRebar.Id, 0);
                                var coupler = RebarCoupler.Create(
                                    doc, couplerType.Id, previousData, nextData, out var couplerError);
                                // A null coupler comes with an error code. The code is turned into
                                // a localized reason through the "rce" item key and recorded
                                // against the earlier bar.
                                if (coupler == null)
                                {
                                    resultService.Add(
                                        Language.GetItem("m4") + ": " +
                                        Language.GetItem("ReinforcementCoupler", $"rce{(int)couplerError}"),
                                        previousRebar.Id.ToString(),
                                        ResultItemType.Error);
                                }
                                else if (mechanicalConnect.CopySharedParameterValuesToCouplers)
                                {
                                    // Copies shared parameter values from the source bar to the
                                    // coupler when that option is set.
                                    CopyParameters(sourceRebar, coupler);
                                }
                            }
                            catch (Exception couplerException)
                            {
                                // An exception is recorded against both bars, since either end may
                                // be the cause.
                                resultService.Add(
                                    Language.GetItem("m4") + ": " + couplerException.Message,
                                    previousRebar.Id.ToString(),
                                    ResultItemType.Error);
                                resultService.Add(
                                    Language.GetItem("m4") + ": " + couplerException.Message,
                                    nextRebar.Id.ToString(),
                                    ResultItemType.Error);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Catches any failure while splitting this bar, including curve building
                        // errors from GetCurvedRodCurves, and moves on to the next bar.
                        resultService.Add($"{Language.GetItem("m5")}: {exception.Message}", sourceRebar.Id.ToString(), ResultItemType.Error);
                    }
                }

                // Rolling back discards every bar split so far, not just the one in progress when
                // cancel was pressed.
                if (isNeedCancel)
                    t.RollBack();
                else
                    t.Commit();
            }

            // The window lives on its own thread, so it is closed through its dispatcher once the
            // transaction has finished.
            progressWindowWindow?.Dispatcher.Invoke(() => progressWindowWindow.Close());

            resultService.Show(ModPlus.GetRevitWindowHandle(), separator: "; ");
        }

        /// <summary>
        /// Produces the axes of the pieces in order. The signed gap sets the offset between one
        /// piece's end and the next piece's start: positive for butt and coupler gaps, negative for
        /// overlaps, zero for any other method. The iterator is lazy; Split materializes it with
        /// ToList.
        /// </summary>
        private IEnumerable<Line> GetSplitLines(Line sourceLine, double couplerGapLength = double.NaN)
        {
            var gapLength = _connectMethod.ConnectMethod switch
            {
                ButtConnectMethod buttConnectMethod => buttConnectMethod.GapLength.MmToFt(),
                MechanicalConnect => couplerGapLength,
                OverlapConnectMethod overlapConnectMethod => -overlapConnectMethod.OverlapLength.MmToFt(),
                CurvedRodsConnectMethod curvedRodsConnectMethod => -curvedRodsConnectMethod.OverlapLength.MmToFt(),
                _ => 0
            };

            // Each part stores its length and its offset from the previous part's end. The lines
            // are built from these parts at the end.
            var splitParts = new List<SplitPart>();
            switch (_splitMethod.SplitMethod)
            {
                case ExactLengthSplitMethod exactLengthSplitMethod:
                    var exactLength = exactLengthSplitMethod.ExactLength.MmToFt();
                    // A bar no longer than the target is returned whole. splitParts stays empty,
                    // so the iterator ends after this line.
                    if (sourceLine.Length <= exactLength)
                    {
                        // В таком случае изменений не вносим, возвращаем рабочую линию
                        yield return sourceLine;
                    }
                    else
                    {
                        // Full-length parts are added while a whole part plus its gap still fits;
                        // the rest becomes a shorter last part. With a 10-unit bar, length 4 and a
                        // butt gap of 0.5, the parts are 4, 4 and 1. With an overlap of 1, the
                        // parts are three pieces of length 4 at starts 0, 3 and 6.
                        var lengthSum = exactLength;
                        splitParts.Add(new SplitPart(0, exactLength));
                        while (lengthSum < sourceLine.Length)
                        {
                            if (sourceLine.Length - lengthSum >= exactLength + gapLength)
                            {
                                lengthSum += exactLength + gapLength;
                                splitParts.Add(new SplitPart(gapLength, exactLength));
                            }
                            else
                            {
                                // This remainder can be tiny or negative. The tolerance check
                                // below drops such a part.
                                splitParts.Add(new SplitPart(gapLength, sourceLine.Length - lengthSum - gapLength));
                                break;
                            }
                        }

                        // Swaps the first and last lengths so the short remainder comes first. The
                        // first part keeps offset 0.
                        if (exactLengthSplitMethod.RemainderBias == RemainderBias.ToStart)
                        {
                            var length = splitParts[0].LineLength;
                            splitParts[0] = new SplitPart(0, splitParts[splitParts.Count - 1].LineLength);
                            splitParts[splitParts.Count - 1] = new SplitPart(
                                splitParts[splitParts.Count - 1].PreviousEndDisplacement,
                                length);
                        }
                        else if (exactLengthSplitMethod.RemainderBias == RemainderBias.ToMiddle)
                        {
                            // Swaps the middle and last lengths, and both take the last part's
                            // offset. Lengths 4, 4, 4, 1 become 4, 4, 1, 4.
                            var index = splitParts.Count / 2;
                            var length = splitParts[index].LineLength;
                            splitParts[index] = new SplitPart(
                                splitParts[splitParts.Count - 1].PreviousEndDisplacement,
                                splitParts[splitParts.Count - 1].LineLength);
                            splitParts[splitParts.Count - 1] = new SplitPart(
                                splitParts[splitParts.Count - 1].PreviousEndDisplacement,
                                length);
                        }
                    }

                    break;
                case MaxLengthSplitMethod maxLengthSplitMethod:
                    var maxLength = maxLengthSplitMethod.MaxLength.MmToFt();
                    if (sourceLine.Length <= maxLength)
                    {
                        // В таком случае изменений не вносим, возвращаем рабочую линию
                        yield return sourceLine;
                    }
                    else
                    {
                        // Starts from the fewest parts the length allows and adds parts until the
                        // base length fits. With a 10-unit bar, a maximum of 4 and a 0.5 butt gap,
                        // two parts give 5, which is too long. Three parts give 3.25, and each
                        // part becomes 3.25 − 0.25 = 3, so 3 + 0.5 + 3 + 0.5 + 3 = 10.
                        var maxCount = (int)(sourceLine.Length / maxLength);
                        var length = IsOverlapConnectMethod()
                            ? (sourceLine.Length + Math.Abs(gapLength) / 2 * (maxCount - 2)) / maxCount
                            : (sourceLine.Length - Math.Abs(gapLength) / 2 * (maxCount - 2)) / maxCount;
                        // The base length is checked before the half-gap is added or taken away.
                        // For overlaps, each final part is longer than this value by half the
                        // overlap.
                        while (length > maxLength)
                        {
                            maxCount++;
                            length = IsOverlapConnectMethod()
                                ? (sourceLine.Length + Math.Abs(gapLength) / 2 * (maxCount - 2)) / maxCount
                                : (sourceLine.Length - Math.Abs(gapLength) / 2 * (maxCount - 2)) / maxCount;
                        }

                        for (var index = 0; index < maxCount; index++)
                        {
                            // Adding half the overlap, or taking away half the gap, to each of n
                            // parts keeps the total span equal to the source length once n − 1
                            // offsets are applied.
                            var additionalLength = IsOverlapConnectMethod()
                                ? Math.Abs(gapLength) / 2
                                : -Math.Abs(gapLength) / 2;
                            splitParts.Add(new SplitPart(gapLength, length + additionalLength));
                        }
                    }

                    break;
                case NumberSplitMethod numberSplitMethod:
                    // Same base-length formula as the maximum-length case, but with the requested
                    // number of parts.
                    var lineLength = IsOverlapConnectMethod()
                        ? (sourceLine.Length + Math.Abs(gapLength) / 2 * (numberSplitMethod.Number - 2)) / numberSplitMethod.Number
                        : (sourceLine.Length - Math.Abs(gapLength) / 2 * (numberSplitMethod.Number - 2)) / numberSplitMethod.Number;
                    for (var index = 0; index < numberSplitMethod.Number; index++)
                    {
                        var additionalLength = IsOverlapConnectMethod()
                            ? Math.Abs(gapLength) / 2
                            : -Math.Abs(gapLength) / 2;
                        splitParts.Add(new SplitPart(gapLength, lineLength + additionalLength));
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_splitMethod.SplitMethod), @"Unknown split method");
            }

            if (!splitParts.Any())
                yield break;

            XYZ direction = sourceLine.Direction;
            SplitPart previousSplitPart = null;
            XYZ previousEnd = null;
            foreach (var splitPart in splitParts)
            {
                // Parts shorter than Revit's short curve tolerance are skipped. The next kept part
                // is placed from the last kept end.
                if (splitPart.LineLength < _uiApplication.Application.ShortCurveTolerance)
                    continue;

                // The first kept part always starts at the source start, and its own offset is
                // ignored. Later parts start at the previous end plus the offset, and a negative
                // offset steps back into an overlap.
                var startPoint = previousSplitPart == null
                    ? sourceLine.GetEndPoint(0)
                    : previousEnd + (direction * splitPart.PreviousEndDisplacement);
                var line = Line.CreateBound(startPoint, startPoint + (direction * splitPart.LineLength));

                previousSplitPart = splitPart;
                previousEnd = line.GetEndPoint(1);
                yield return line;
            }
        }

        /// <summary>
        /// Rebuilds the source's layout rule on targetRebar, scaled by factor for spread sets.
        /// roundDown marks the offset spread set, which gets the shorter path and the truncated
        /// count.
        /// </summary>
        private void SetLayout(Rebar sourceRebar, Rebar targetRebar, double factor, bool roundDown)
        {
            var distributionPath = sourceRebar.GetShapeDrivenAccessor().GetDistributionPath();
            var distributionPathLength = distributionPath.Length;
            if (roundDown)
                distributionPathLength -= sourceRebar.MaxSpacing * factor;
            var normal = sourceRebar.GetShapeDrivenAccessor().Normal;
            // The layout is reversed when the distribution path points the same way as the normal,
            // that is, when their dot product is about 1.
            var shouldReverseDirection = Math.Abs(distributionPath.Direction.DotProduct(normal) - 1) < 0.0001;

            if (sourceRebar.LayoutRule == RebarLayoutRule.NumberWithSpacing)
            {
                // The divided count can drop to 1, and a layout with one position is made single.
                var barsQuantity = Substract(sourceRebar.Quantity, factor, roundDown);
                if (barsQuantity == 1)
                {
                    targetRebar.GetShapeDrivenAccessor().SetLayoutAsSingle();
                }
                else
                {
                    // Excluded end bars still take up positions, so one position is added for each
                    // excluded end to keep the visible count.
                    if (!sourceRebar.IncludeFirstBar)
                        barsQuantity++;

                    if (!sourceRebar.IncludeLastBar)
                        barsQuantity++;

                    targetRebar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(
                        barsQuantity,
                        sourceRebar.MaxSpacing * factor,
                        shouldReverseDirection,
                        sourceRebar.IncludeFirstBar,
                        sourceRebar.IncludeLastBar);
                }
            }
            else if (sourceRebar.LayoutRule == RebarLayoutRule.FixedNumber)
            {
                var barPositions = Substract(sourceRebar.NumberOfBarPositions, factor, roundDown);
                if (barPositions == 1)
                {
                    targetRebar.GetShapeDrivenAccessor().SetLayoutAsSingle();
                }
                else
                {
                    targetRebar.GetShapeDrivenAccessor().SetLayoutAsFixedNumber(
                        barPositions,
                        distributionPathLength,
                        shouldReverseDirection,
                        sourceRebar.IncludeFirstBar,
                        sourceRebar.IncludeLastBar);
                }
            }
            else if (sourceRebar.LayoutRule == RebarLayoutRule.MaximumSpacing)
            {
                targetRebar.GetShapeDrivenAccessor().SetLayoutAsMaximumSpacing(
                    sourceRebar.MaxSpacing * factor,
                    distributionPathLength,
                    shouldReverseDirection,
                    sourceRebar.IncludeFirstBar,
                    sourceRebar.IncludeLastBar);
            }
            else if (sourceRebar.LayoutRule == RebarLayoutRule.MinimumClearSpacing)
            {
                targetRebar.GetShapeDrivenAccessor().SetLayoutAsMinimumClearSpacing(
                    sourceRebar.MaxSpacing * factor,
                    distributionPathLength,
                    shouldReverseDirection,
                    sourceRebar.IncludeFirstBar,
                    sourceRebar.IncludeLastBar);
            }
            else if (sourceRebar.LayoutRule == RebarLayoutRule.Single)
            {
                targetRebar.GetShapeDrivenAccessor().SetLayoutAsSingle();
            }

            // Include flags are copied again only for non-single layouts.
            if (targetRebar.LayoutRule != RebarLayoutRule.Single)
            {
                targetRebar.IncludeFirstBar = sourceRebar.IncludeFirstBar;
                targetRebar.IncludeLastBar = sourceRebar.IncludeLastBar;
            }
        }

        /// <summary>
        /// A factor near 1 leaves the count unchanged. Otherwise the count is divided by the
        /// factor: truncated for the spread set, rounded half away from zero for the main set.
        /// Seven positions with factor 2 give 3 and 4.
        /// </summary>
        private int Substract(int i, double factor, bool roundDown)
        {
            if (Math.Abs(factor - 1) < 0.1)
                return i;
            
            return roundDown
                ? (int)(i / factor)
                : (int)Math.Round(i / factor, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Copies every extensible storage entity on the source, looking each schema up by its
        /// GUID.
        /// </summary>
        private void CopyExtData(Rebar sourceRebar, Rebar targetRebar)
        {
            foreach (var schemaId in sourceRebar.GetEntitySchemaGuids())
            {
                var schema = Schema.Lookup(schemaId);
                targetRebar.SetEntity(sourceRebar.GetEntity(schema));
            }
        }

        /// <summary>
        /// Copies only string values, between writable parameters with the same name. If both
        /// parameters are shared but have different GUIDs, the pair is skipped even when the names
        /// match.
        /// </summary>
        private void CopyParameters(Rebar sourceRebar, Rebar targetRebar)
        {
            var sourceRebarParameters = sourceRebar.Parameters.OfType<Parameter>().Where(p => !p.IsReadOnly);
            foreach (var sourceRebarParameter in sourceRebarParameters)
            {
                var targetRebarParams = targetRebar.Parameters.OfType<Parameter>().Where(p => !p.IsReadOnly);
                foreach (var targetRebarParam in targetRebarParams)
                {
                    if (sourceRebarParameter.IsShared && targetRebarParam.IsShared &&
                        sourceRebarParameter.GUID != targetRebarParam.GUID)
                        continue;

                    if (sourceRebarParameter.Definition.Name == targetRebarParam.Definition.Name &&
                        sourceRebarParameter.StorageType == StorageType.String &&
                        targetRebarParam.StorageType == StorageType.String)
                    {
                        targetRebarParam.Set(sourceRebarParameter.AsString());
                    }
                }
            }
        }


        /// <summary>
        /// Matches writable shared parameters by GUID and storage type. Values of any of the four
        /// storage types are copied.
        /// </summary>
        private void CopyParameters(Rebar sourceRebar, RebarCoupler targetRebarCoupler)
        {
            var sourceRebarParameters =
                sourceRebar.Parameters.OfType<Parameter>().Where(p => !p.IsReadOnly && p.IsShared);
            foreach (var sourceRebarParameter in sourceRebarParameters)
            {
                var targetRebarParams = targetRebarCoupler.Parameters.OfType<Parameter>()
                    .Where(p => !p.IsReadOnly && p.IsShared);
                foreach (var targetRebarParam in targetRebarParams)
                {
                    if (sourceRebarParameter.GUID == targetRebarParam.GUID &&
                        sourceRebarParameter.StorageType == targetRebarParam.StorageType)
                    {
                        if (sourceRebarParameter.StorageType == StorageType.String)
                            targetRebarParam.Set(sourceRebarParameter.AsString());
                        else if (sourceRebarParameter.StorageType == StorageType.Integer)
                            targetRebarParam.Set(sourceRebarParameter.AsInteger());
                        else if (sourceRebarParameter.StorageType == StorageType.Double)
                            targetRebarParam.Set(sourceRebarParameter.AsDouble());
                        else if (sourceRebarParameter.StorageType == StorageType.ElementId)
                            targetRebarParam.Set(sourceRebarParameter.AsElementId());
                    }
                }
            }
        }

        /// <summary>
        /// Skipped for single layouts. Otherwise the mode is copied only in views where the source
        /// has its own presentation override.
        /// </summary>
        private void CopyPresentationMode(Rebar sourceRebar, Rebar targetRebar, IEnumerable<View> views)
        {
            if (targetRebar.LayoutRule == RebarLayoutRule.Single)
                return;

            foreach (var targetView in views)
            {
                if (sourceRebar.HasPresentationOverrides(targetView))
                {
                    targetRebar.SetPresentationMode(targetView, sourceRebar.GetPresentationMode(targetView));
                }
            }
        }

        /// <summary>
        /// Solid display applies only to 3D views; the unobscured state is copied for every view
        /// passed in.
        /// </summary>
        private void CopyUnobscuredState(Rebar sourceRebar, Rebar targetRebar, IEnumerable<View> views)
        {
            foreach (var targetView in views)
            {
                if (targetView is View3D view3D)
                    targetRebar.SetSolidInView(view3D, sourceRebar.IsSolidInView(view3D));

                targetRebar.SetUnobscuredInView(targetView, sourceRebar.IsUnobscuredInView(targetView));
            }
        }

        /// <summary>
        /// The gap between bar ends inside a coupler is its length minus both bar engagements. A
        /// 0.2 coupler with 0.08 engagements on each side leaves 0.04.
        /// </summary>
        private double GetCouplerGapLength(FamilySymbol familySymbol)
        {
            return familySymbol.get_Parameter(BuiltInParameter.COUPLER_LENGTH).AsDouble() -
                   familySymbol.get_Parameter(BuiltInParameter.COUPLER_MAIN_ENGAGEMENT).AsDouble() -
                   familySymbol.get_Parameter(BuiltInParameter.COUPLER_LINKED_ENGAGEMENT).AsDouble();
        }

        /// <summary>
        /// Builds a bar that runs straight, steps one bar diameter sideways over bendLength, then
        /// runs straight for the overlap plus the indent. The along-axis total still equals the
        /// input line's length. The sideways direction is the axis crossed with the layout
        /// direction, reversed for a downward bend.
        /// </summary>
        private List<Curve> GetCurvedRodCurves(Line line, XYZ layoutDirection, double diameter)
        {
            var startPoint = line.GetEndPoint(0);
            var endPoint = line.GetEndPoint(1);
            var direction = line.Direction;
            var curvedRodsConnectMethod = (CurvedRodsConnectMethod)_connectMethod.ConnectMethod;
            var overlapLength = curvedRodsConnectMethod.OverlapLength.MmToFt();
            var bendIndent = curvedRodsConnectMethod.BendIndent.MmToFt();
            var bendLength = curvedRodsConnectMethod.BendLength.MmToFt();

            var curvedRodBendDirection = direction.CrossProduct(layoutDirection);
            if(curvedRodsConnectMethod.BendDirection == BendDirection.Down)
                curvedRodBendDirection = curvedRodBendDirection.Negate();
            
            var firstLine = GeometryUtils.TryCreateLine(
                startPoint,
                endPoint - direction * (overlapLength + bendIndent + bendLength));
            // A null line means a segment could not be created, for example when the overlap,
            // indent and bend are longer than the piece. The exception fails the whole source bar
            // in Split.
            if (firstLine == null)
                throw new Exception(Language.GetItem("m6"));
            var secondLine = GeometryUtils.TryCreateLine(
                firstLine.GetEndPoint(1),
                firstLine.GetEndPoint(1) + direction * bendLength + curvedRodBendDirection * diameter);
            if (secondLine == null)
                throw new Exception(Language.GetItem("m6"));
            var thirdLine = GeometryUtils.TryCreateLine(
                secondLine.GetEndPoint(1),
                secondLine.GetEndPoint(1) + direction * (overlapLength + bendIndent));
            if (thirdLine == null)
                throw new Exception(Language.GetItem("m6"));

            return new List<Curve> { firstLine, secondLine, thirdLine };
        }

        /// <summary>
        /// These two methods join by overlapping, so their gap is negative and piece lengths grow
        /// by half the overlap instead of shrinking by half the gap.
        /// </summary>
        private bool IsOverlapConnectMethod() => _connectMethod.ConnectMethod is OverlapConnectMethod or CurvedRodsConnectMethod;

        /// <summary>
        /// One planned piece: its length and its offset from the previous kept piece's end. The
        /// offset of the first kept piece is not used.
        /// </summary>
        private class SplitPart
        {
            public SplitPart(double previousEndDisplacement, double lineLength)
            {
                PreviousEndDisplacement = previousEndDisplacement;
                LineLength = lineLength;
            }

            /// <summary>
            /// Gap length or negative overlap along the axis
            /// </summary>
            public double PreviousEndDisplacement { get; }

            /// <summary>
            /// Length of current rebar
            /// </summary>
            public double LineLength { get; }
        }
    }
}
