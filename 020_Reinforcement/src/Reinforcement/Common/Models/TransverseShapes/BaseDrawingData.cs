/*
 * Builds lists of 2D curves for a transverse bar that wraps around working rebars, one list for an
 * on-screen preview and two for creating the bar in Revit. Subclasses supply the shape definition,
 * the covered working rebars with their center offsets and diameters, the section lengths, the
 * cover and the bar types. GenerateCurves picks a private generator from the shape's orientation,
 * coverage and image name, fills PreviewCurves and then raises DataGenerated.
 * GenerateCurvesForRevit must run after it, because it rebuilds the two Revit lists partly by
 * copying PreviewCurves and, for the circle girth, by reading the hook rebars that GenerateCurves
 * stored. GetCurvesForRevit then returns one of the two Revit lists, chosen by named shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;

namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Data for transverse shape curves drawing
    /// </summary>
    public abstract class BaseDrawingData
    {
        /// <summary>
        /// Hook rebars from the last GenerateCurves call. They are kept here because
        /// GenerateCurvesForRevit takes no arguments and must build the circle girth from the same
        /// bars. The field stays null when GenerateCurves was called without hook bars.
        /// </summary>
        private IList<WorkRebarNumber>? _rebarNumbersForHooks;

        /// <summary>
        /// The DataGenerated event occurs when creation of data for drawing has ended
        /// </summary>
        public event EventHandler? DataGenerated;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDrawingData"/> class.
        /// </summary>
        protected BaseDrawingData()
        {
            // The three lists are created once and exposed through getter-only properties. Every
            // generator clears and refills them in place, so a caller that holds one of these
            // references sees each new result.
            PreviewCurves = new List<ShapeDrawingItem>();
            RevitCurvesSketchHooks = new List<ShapeDrawingItem>();
            RevitCurvesRevitHooks = new List<ShapeDrawingItem>();
        }

        /// <summary>
        /// Selected transverse shape definition
        /// </summary>
        protected abstract TransverseShapeDefinition TransverseShapeDefinition { get; }

        /// <summary>
        /// Get numbers for working rebars with covered position
        /// </summary>
        protected abstract IList<WorkRebarNumber> CoveredRodsNumbers { get; }

        /// <summary>
        /// Get rectangular profile first length
        /// </summary>
        protected abstract double RectangularProfileFirstLength { get; }
        
        /// <summary>
        /// Get rectangular profile second length
        /// </summary>
        protected abstract double RectangularProfileSecondLength { get; }

        /// <summary>
        /// Get work concrete cover
        /// </summary>
        protected abstract double WorkingRebarCover { get; }

        /// <summary>
        /// Get rebar bar type wrapper for transverse shape rebar
        /// </summary>
        protected abstract RebarBarTypeWrapper RebarBarTypeWrapper { get; }
        
        /// <summary>
        /// Get rebar bar type wrapper for middle work rebars
        /// </summary>
        protected abstract RebarBarTypeWrapper WorkingRebarBarType { get; }

        /// <summary>
        /// Get whether top work rebars have another diameter
        /// </summary>
        protected abstract bool AnotherTopDiameter { get; }

        /// <summary>
        /// Get rebar bar type wrapper for top work rebars
        /// </summary>
        protected abstract RebarBarTypeWrapper TopDiameter { get; }

        /// <summary>
        /// Get curves for preview
        /// </summary>
        public List<ShapeDrawingItem> PreviewCurves { get; }

        /// <summary>
        /// Get curves for revit with sketch hooks
        /// </summary>
        public List<ShapeDrawingItem> RevitCurvesSketchHooks { get; }

        /// <summary>
        /// Get curves for revit with revit hooks on straights
        /// </summary>
        public List<ShapeDrawingItem> RevitCurvesRevitHooks { get; }

        /// <summary>
        /// Generate curves
        /// </summary>
        /// <param name="rebarNumbersForHooks">Rebar numbers to create hooks. For circle image only</param>
        public void GenerateCurves(IList<WorkRebarNumber>? rebarNumbersForHooks = null)
        {
            // Stored before anything else, even when the shape is not a circle girth, so that a
            // later GenerateCurvesForRevit call works from the same hook bars.
            _rebarNumbersForHooks = rebarNumbersForHooks;
            // All three lists are cleared, not just the preview, because several preview
            // generators also write Revit curves. The straight shapes fill all three lists, and
            // the C-shaped preview adds one line to RevitCurvesRevitHooks. A combination that
            // matches no branch below leaves all three lists empty, but DataGenerated still fires.
            PreviewCurves.Clear();
            RevitCurvesSketchHooks.Clear();
            RevitCurvesRevitHooks.Clear();
            // Read once into a local, so every branch below tests the same definition object.
            var shapeDef = TransverseShapeDefinition;
            // Dispatch goes by orientation first (circle or not), then by coverage, then by image
            // name. For example, Horizontal_Two_Cshaped is reached only with a non-circle
            // orientation and Coverage.Two.
            if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Circle)
            {
                // круг
                if (shapeDef.Coverage == TransverseShapeCoverage.All)
                {
                    // The circle girth preview needs the hook bars, so nothing is drawn for it
                    // when the list is null. The spiral needs only the covered rebars.
                    if (shapeDef.ImageName == TransverseShapeImageName.Circle_Girth && rebarNumbersForHooks != null)
                        GenerateCircleGirthForPreview(rebarNumbersForHooks);
                    else if (shapeDef.ImageName == TransverseShapeImageName.Circle_Spiral)
                        GenerateCircleSpiralForPreview();
                }
            }
            else
            {
                // прямоугольник
                if (shapeDef.Coverage == TransverseShapeCoverage.Two)
                {
                    // For the straight shapes, the side flag is true when any covered bar reports
                    // TopLeft (horizontal) or BottomLeft (vertical). The flag flips the side of
                    // the bar centers on which the line is placed.
                    if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Straight)
                        GenerateTwoStraightForPreviewAndRevit(
                            true,
                            CoveredRodsNumbers.Any(n => n.RelativePosition == RelativeWorkRebarPosition.TopLeft));
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Straight)
                        GenerateTwoStraightForPreviewAndRevit(
                            false,
                            CoveredRodsNumbers.Any(n => n.RelativePosition == RelativeWorkRebarPosition.BottomLeft));
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Cshaped)
                    {
                        // Same flag as for the straight shape. In the C-shaped preview it swaps
                        // the start and end points of each arc across the bar center.
                        var onRebarOtherSide = CoveredRodsNumbers.Any(n =>
                            n.RelativePosition == RelativeWorkRebarPosition.TopLeft);
                        GenerateTwoCShapedForPreview(true, onRebarOtherSide);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Cshaped)
                    {
                        var onRebarOtherSide = CoveredRodsNumbers.Any(n =>
                            n.RelativePosition == RelativeWorkRebarPosition.BottomLeft);
                        GenerateTwoCShapedForPreview(false, onRebarOtherSide);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Sshaped)
                        GenerateTwoSShapedForPreview(true);
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Sshaped)
                        GenerateTwoSShapedForPreview(false);
                }
                else if (shapeDef.Coverage == TransverseShapeCoverage.Three)
                {
                    // Three-bar shapes are chosen by orientation alone; the image name is not
                    // checked in this branch.
                    if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                        GenerateThreeHorizontalForPreview();
                    else if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Vertical)
                        GenerateThreeVerticalForPreview();
                }
                else if (shapeDef.Coverage == TransverseShapeCoverage.Four)
                {
                    // Girth45 is matched only by its horizontal image name. It has a single
                    // generator that takes no orientation argument.
                    if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Girth)
                        GenerateHorizontalRectangularGirthForPreview();
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Girth)
                        GenerateVerticalRectangularGirthForPreview();
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Girth45)
                        GenerateRectangularGirth45ForPreview();
                }
            }

            // Raised after the lists are complete, so handlers can read PreviewCurves at once.
            // GenerateCurvesForRevit does not raise this event.
            InvokeDataGeneratedEvent();
        }

        /// <summary>
        /// Generate curves for revit
        /// </summary>
        public void GenerateCurvesForRevit()
        {
            // Only the two Revit lists are reset. PreviewCurves from the last GenerateCurves call
            // is kept because the straight and spiral cases copy it, so calling this first gives
            // empty copies for those cases.
            RevitCurvesSketchHooks.Clear();
            RevitCurvesRevitHooks.Clear();
            var shapeDef = TransverseShapeDefinition;
            if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Circle)
            {
                // круг
                if (shapeDef.Coverage == TransverseShapeCoverage.All)
                {
                    // This branch relies on the hook bars stored by the last GenerateCurves call,
                    // so that call has to come first.
                    if (shapeDef.ImageName == TransverseShapeImageName.Circle_Girth)
                        GenerateCircleGirthForRevit(_rebarNumbersForHooks);
                    else if (shapeDef.ImageName == TransverseShapeImageName.Circle_Spiral)
                        RevitCurvesRevitHooks.AddRange(PreviewCurves);
                }
            }
            else
            {
                // прямоугольник
                if (shapeDef.Coverage == TransverseShapeCoverage.Two)
                {
                    if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Straight)
                    {
                        // A straight bar has no bends, so the preview line is used unchanged in
                        // both Revit lists. It replaces the copies the preview generator added,
                        // which were cleared above.
                        RevitCurvesSketchHooks.AddRange(PreviewCurves);
                        RevitCurvesRevitHooks.AddRange(PreviewCurves);
                    } 
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Straight)
                    {
                        RevitCurvesSketchHooks.AddRange(PreviewCurves);
                        RevitCurvesRevitHooks.AddRange(PreviewCurves);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Cshaped)
                    {
                        // Both Revit variants are built from the same flag, so the sketch-hook and
                        // Revit-hook curves are offset to the same side of the bars.
                        var onRebarOtherSide = CoveredRodsNumbers.Any(n =>
                            n.RelativePosition == RelativeWorkRebarPosition.TopLeft);
                        GenerateTwoCShapedForRevitWithSketchHook(true, onRebarOtherSide);
                        GenerateTwoCShapedForRevitWithRevitHook(true, onRebarOtherSide);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Cshaped)
                    {
                        var onRebarOtherSide = CoveredRodsNumbers.Any(n =>
                            n.RelativePosition == RelativeWorkRebarPosition.BottomLeft);
                        GenerateTwoCShapedForRevitWithSketchHook(false, onRebarOtherSide);
                        GenerateTwoCShapedForRevitWithRevitHook(false, onRebarOtherSide);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Two_Sshaped)
                    {
                        // The sketch-hook and Revit-hook S shapes are generated one after the
                        // other; GetCurvesForRevit later picks one list by named shape.
                        GenerateTwoSShapedForRevitSketchHook(true);
                        GenerateTwoSShapedForRevitRevitHook(true);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Two_Sshaped)
                    {
                        GenerateTwoSShapedForRevitSketchHook(false);
                        GenerateTwoSShapedForRevitRevitHook(false);
                    }
                }
                else if (shapeDef.Coverage == TransverseShapeCoverage.Three)
                {
                    if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                        GenerateThreeHorizontalForRevit();
                    else if (shapeDef.ShapeOrientation == TransverseShapeOrientation.Vertical)
                        GenerateThreeVerticalForRevit();
                }
                else if (shapeDef.Coverage == TransverseShapeCoverage.Four)
                {
                    if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Girth)
                    {
                        // Four-coverage shapes have only a Revit-hook generator, so
                        // RevitCurvesSketchHooks stays empty for every girth.
                        GenerateRectangularGirthForRevitWithoutHooks(true);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Vertical_Girth)
                    {
                        GenerateRectangularGirthForRevitWithoutHooks(false);
                    }
                    else if (shapeDef.ImageName == TransverseShapeImageName.Horizontal_Girth45)
                    {
                        GenerateRectangularGirth45ForRevitWithoutHooks();
                    }
                }
            }
        }

        /// <summary>
        /// Get curves for revit by named shape
        /// </summary>
        /// <param name="namedShape">Named shape</param>
        public List<ShapeDrawingItem> GetCurvesForRevit(RebarNamedShape namedShape)
        {
            // Only the two sketch-hook named shapes map to RevitCurvesSketchHooks; every other
            // value, Girth and Triangular included, falls through to RevitCurvesRevitHooks. The
            // returned list is the live property, so it changes on the next generate call.
            return namedShape switch
            {
                RebarNamedShape.CShapedWithSketchHook or RebarNamedShape.SShapedWithSketchHook => RevitCurvesSketchHooks,
                _ => RevitCurvesRevitHooks
            };
        }

        /// <summary>
        /// Builds the single straight bar between the two covered rebars. Its length is fitted to
        /// whichever section side is nearer, not to the bar spacing alone, and the same line goes
        /// into all three lists.
        /// </summary>
        private void GenerateTwoStraightForPreviewAndRevit(
            bool isHorizontal, bool onRebarOtherSide)
        {
            var topLength = RectangularProfileFirstLength.FtToMm();
            var bottomLength = RectangularProfileSecondLength.FtToMm();
            var workingRebarCover = WorkingRebarCover;

            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var dist = GetDistance(p1, p2);
            // Estimated outer width across the two bars: the center distance, plus both half
            // diameters, plus cover on each side. Example: centers 300 apart, diameters 20 and 20,
            // cover 40 give 300 + 10 + 10 + 80 = 400.
            var calcRectangularProfileLength = dist +
                                               CoveredRodsNumbers[0].RebarData.Diameter / 2 +
                                               CoveredRodsNumbers[1].RebarData.Diameter / 2 +
                                               workingRebarCover * 2;
            // Picks whichever section length is closer to that estimate. On a tie the bottom
            // length wins because the test is strict. With lengths 400 and 600 and an estimate of
            // 400, the top length (difference 0) is chosen.
            var nearestSide = Math.Abs(topLength - calcRectangularProfileLength) <
                              Math.Abs(bottomLength - calcRectangularProfileLength)
                ? topLength
                : bottomLength;
            // Each end reaches past its bar center by half of what is left after cover and
            // spacing: (400 - 80 - 300) / 2 = 10 in the example. A negative result pulls the ends
            // back toward each other.
            var tailLength = (nearestSide - workingRebarCover * 2 - dist) / 2;
            // Distance from each bar center to the centerline of this bar when it lies against
            // that bar, per GetCenterLineOffset.
            var w1CenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var w2CenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            // если разный диаметр рабочих на данном ряду - устанавливаем одинаковые центральные линии для обрезки хомута на них
            if (Math.Abs(w1CenterToCut - w2CenterToCut) > 0.01 && isHorizontal)
            {
                // взять наружный
                if (CoveredRodsNumbers[0].RebarData.IsCornerRebar)
                {
                    // крайний обрезать до центра так, чтобы не выступал
                    if (TopDiameter.ModelDiameterMm > WorkingRebarBarType.ModelDiameterMm)
                        w2CenterToCut += TopDiameter.ModelDiameterMm - WorkingRebarBarType.ModelDiameterMm;
                    else
                        w1CenterToCut += WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm;
                }
                else
                {
                    // For a non-corner first bar only half the diameter difference is added; a
                    // corner bar gets the full difference. Example: top 25 and working 20 give +5
                    // on the second offset for a corner bar and +2.5 here. When the top type is
                    // not larger, the first offset grows instead. The whole block runs only for
                    // horizontal shapes whose two offsets differ by more than 0.01.
                    if (TopDiameter.ModelDiameterMm > WorkingRebarBarType.ModelDiameterMm)
                        w2CenterToCut += (TopDiameter.ModelDiameterMm - WorkingRebarBarType.ModelDiameterMm) / 2;
                    else
                        w1CenterToCut += (WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm) / 2;
                }
            }
            // First end point: moved off the first bar center across the bar axis by its offset,
            // in the plus direction when the side flag is set and minus otherwise. It is then
            // moved along the bar by tailLength: up for horizontal, left for vertical.
            var p3_leftTop = isHorizontal
                ? new Point(onRebarOtherSide ? p1.X + w1CenterToCut : p1.X - w1CenterToCut, p1.Y)
                : new Point(p1.X, onRebarOtherSide ? p1.Y + w1CenterToCut : p1.Y - w1CenterToCut);
            p3_leftTop = isHorizontal
                ? new Point(p3_leftTop.X, p3_leftTop.Y + tailLength)
                : new Point(p3_leftTop.X - tailLength, p3_leftTop.Y);
            // The second end mirrors the first around the second bar: same side rule, but the tail
            // goes down (horizontal) or right (vertical), so the line runs past both bars.
            var p4_leftBottom = isHorizontal
                ? new Point(onRebarOtherSide ? p2.X + w2CenterToCut : p2.X - w2CenterToCut, p2.Y)
                : new Point(p2.X, onRebarOtherSide ? p2.Y + w2CenterToCut : p2.Y - w2CenterToCut);
            p4_leftBottom = isHorizontal
                ? new Point(p4_leftBottom.X, p4_leftBottom.Y - tailLength)
                : new Point(p4_leftBottom.X + tailLength, p4_leftBottom.Y);
            
            // The same end points go into all three lists. GenerateCurvesForRevit later replaces
            // the Revit entries with copies of PreviewCurves, which hold this same line.
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_leftTop, p4_leftBottom));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_leftTop, p4_leftBottom));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_leftTop, p4_leftBottom));
        }

        /// <summary>
        /// Preview of a C-shaped bar: a tail, an arc around the first bar, a straight leg, an arc
        /// around the second bar and a second tail. All offsets use the first bar's diameter, and
        /// tails are three nominal diameters long (GetTailLength(true)).
        /// </summary>
        private void GenerateTwoCShapedForPreview(bool isHorizontal, bool onRebarOtherSide)
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;

            var tailLength = GetTailLength(true);
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);

            #region Левый повернут к хомуту
            // p3, p4 and p5 lie on a circle of radius wCenterToCut around p1. p3 and p5 sit on
            // opposite sides across the bar axis and p4 lies between them, so the arc p3-p4-p5 is
            // half a turn around the bar. The side flag swaps where p3 and p5 go.
            var p3_left_bottom = isHorizontal
                ? new Point(onRebarOtherSide ? p1.X - wCenterToCut : p1.X + wCenterToCut, p1.Y)
                : new Point(p1.X, onRebarOtherSide ? p1.Y - wCenterToCut : p1.Y + wCenterToCut);
            // Tail end: tailLength below p3 for horizontal, or to its right for vertical.
            var p2_left_down = isHorizontal ? new Point(p3_left_bottom.X, p3_left_bottom.Y - tailLength) : new Point(p3_left_bottom.X + tailLength, p3_left_bottom.Y);
            var p4_left_center = isHorizontal ? new Point(p1.X, p1.Y + wCenterToCut) : new Point(p1.X - wCenterToCut, p1.Y);
            var p5_left_top_left = isHorizontal
                ? new Point(onRebarOtherSide ? p1.X + wCenterToCut : p1.X - wCenterToCut, p1.Y)
                : new Point(p1.X, onRebarOtherSide ? p1.Y + wCenterToCut : p1.Y - wCenterToCut);
            // The straight leg ends on the second bar's circle on the same side as p5, so the leg
            // runs parallel to the line joining the two bar centers.
            var p6_right_bottom = isHorizontal
                ? new Point(onRebarOtherSide ? p2.X + wCenterToCut : p2.X - wCenterToCut, p2.Y)
                : new Point(p2.X, onRebarOtherSide ? p2.Y + wCenterToCut : p2.Y - wCenterToCut);
            #endregion

            #region Правый повернут к хомуту
            // p7 sits on the side of p2 opposite to where p4 sits relative to p1, so the second
            // arc turns the other way. Its tail from p8 runs in the opposite direction to the
            // first tail.
            var p7_right_up = isHorizontal ? new Point(p2.X, p2.Y - wCenterToCut) : new Point(p2.X + wCenterToCut, p2.Y);
            var p8_right_top = isHorizontal
                ? new Point(onRebarOtherSide ? p2.X - wCenterToCut : p2.X + wCenterToCut, p2.Y)
                : new Point(p2.X, onRebarOtherSide ? p2.Y - wCenterToCut : p2.Y + wCenterToCut);
            var p10_right_down = isHorizontal ? new Point(p8_right_top.X, p8_right_top.Y + tailLength) : new Point(p8_right_top.X - tailLength, p8_right_top.Y);
            #endregion
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_left_down, p3_left_bottom));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_left_bottom, p4_left_center, p5_left_top_left));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p5_left_top_left, p6_right_bottom));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p6_right_bottom, p7_right_up, p8_right_top));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p8_right_top, p10_right_down));
            
            // The extra line for RevitCurvesRevitHooks uses nominal diameters: the working bar's
            // half diameter plus this bar's full diameter, e.g. 20 / 2 + 8 = 18. It does not use
            // the side flag, and GenerateCurvesForRevit clears and rebuilds that list for this
            // shape.
            var thisRebarDiamMm = RebarBarTypeWrapper.NominalDiameterMm;
            var diamMm = WorkingRebarBarType.NominalDiameterMm;
            var radMm = diamMm / 2 + thisRebarDiamMm;

            p5_left_top_left = isHorizontal
                ? new Point(p1.X - wCenterToCut, p1.Y + radMm)
                : new Point(p1.X - radMm, p1.Y - wCenterToCut);
            p6_right_bottom = isHorizontal
                ? new Point(p2.X - wCenterToCut, p2.Y - radMm)
                : new Point(p2.X + radMm, p2.Y - wCenterToCut);
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p5_left_top_left, p6_right_bottom));
        }

        /// <summary>
        /// Revit sketch-hook C shape. Bar centers pass through MathUtils.GetRounded with 0, tails
        /// are three model diameters long, and the arc ends come from centerToCut based on the
        /// CShapedWithSketchHook bar type's bend diameter. Both bars are treated as having the
        /// first bar's diameter.
        /// </summary>
        private void GenerateTwoCShapedForRevitWithSketchHook(bool isHorizontal, bool onRebarOtherSide)
        {
            var p1 = MathUtils
                .GetRounded(CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset, 0);
            var p2 = MathUtils
                .GetRounded(CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset, 0);

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;

            var w1Diam = CoveredRodsNumbers[0].RebarData.Diameter;
            var centerToCut = GetCenterLineOffsetForRevit(RebarNamedShape.CShapedWithSketchHook, CoveredRodsNumbers[0], false);
            var tailLength = GetTailLength(false);

            #region Левый повернут к хомуту
            // p3 is where this bar's centerline touches the outer face of the first bar: half the
            // working diameter plus half this diameter from the center, e.g. 10 + 4 = 14.
            var p3 = isHorizontal
                ? new Point(p1.X, p1.Y + w1Diam / 2 + thisRebarDiam / 2)
                : new Point(p1.X - (w1Diam / 2 + thisRebarDiam / 2), p1.Y);
            // p4 and p6 are placed centerToCut back toward the bar center and centerToCut to
            // either side, so the arc p4-p3-p6 passes over p3. p4 carries the tail, and the side
            // flag swaps the sides of p4 and p6.
            var p4 = isHorizontal
                ? new Point(onRebarOtherSide ? p3.X - centerToCut : p3.X + centerToCut, p3.Y - centerToCut)
                : new Point(p3.X + centerToCut, onRebarOtherSide ? p3.Y - centerToCut : p3.Y + centerToCut);
            var p5 = isHorizontal ? new Point(p4.X, p4.Y - tailLength) : new Point(p4.X + tailLength, p4.Y);
            var p6 = isHorizontal
                ? new Point(onRebarOtherSide ? p3.X + centerToCut : p3.X - centerToCut, p3.Y - centerToCut)
                : new Point(p3.X + centerToCut, onRebarOtherSide ? p3.Y + centerToCut : p3.Y - centerToCut);
            #endregion

            #region Правый повернут к хомуту
            // The second bar uses the same construction on its opposite face, with p7 as the
            // contact point and p9 carrying the tail.
            var p7 = isHorizontal
                ? new Point(p2.X, p2.Y - (w1Diam / 2 + thisRebarDiam / 2))
                : new Point(p2.X + (w1Diam / 2 + thisRebarDiam / 2), p2.Y);
            var p8 = isHorizontal
                ? new Point(onRebarOtherSide ? p7.X + centerToCut : p7.X - centerToCut, p7.Y + centerToCut)
                : new Point(p7.X - centerToCut, onRebarOtherSide ? p7.Y + centerToCut : p7.Y - centerToCut);
            var p9 = isHorizontal
                ? new Point(onRebarOtherSide ? p7.X - centerToCut : p7.X + centerToCut, p7.Y + centerToCut)
                : new Point(p7.X - centerToCut, onRebarOtherSide ? p7.Y - centerToCut : p7.Y + centerToCut);
            var p10 = isHorizontal ? new Point(p9.X, p9.Y + tailLength) : new Point(p9.X - tailLength, p9.Y);
            #endregion

            // The order forms one continuous chain: each item starts where the previous one ended
            // (p5-p4, p4 to p6, p6-p8, p8 to p9, p9-p10).
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p5, p4));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p4, p3, p6));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p8));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p8, p7, p9));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p9, p10));
        }

        /// <summary>
        /// Revit-hook C shape: one straight segment between the two bars. It reaches past each bar
        /// by half the working diameter plus one full diameter of this bar, and no bend geometry is
        /// added.
        /// </summary>
        private void GenerateTwoCShapedForRevitWithRevitHook(bool isHorizontal, bool onRebarOtherSide)
        {
            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var w1diam = CoveredRodsNumbers[0].RebarData.Diameter;

            var centerToCut = GetCenterLineOffsetForRevit(RebarNamedShape.CShapedWithRevitHook, CoveredRodsNumbers[0], false);

            // Example: a working diameter of 20 and this bar's 8 give 10 + 8 = 18 past each offset
            // point.
            var revitTail = w1diam / 2 + thisRebarDiam;

            // Same side rule as the straight shape: across the bar axis by centerToCut, then along
            // it by revitTail, up or left at the first bar and down or right at the second.
            var p3 = isHorizontal
                ? new Point(onRebarOtherSide ? p1.X + centerToCut : p1.X - centerToCut, p1.Y)
                : new Point(p1.X, onRebarOtherSide ? p1.Y + centerToCut : p1.Y - centerToCut);
            p3 = isHorizontal
                ? new Point(p3.X, p3.Y + revitTail)
                : new Point(p3.X - revitTail, p3.Y);
            
            var p4 = isHorizontal
                ? new Point(onRebarOtherSide ? p2.X + centerToCut : p2.X - centerToCut, p2.Y)
                : new Point(p2.X, onRebarOtherSide ? p2.Y + centerToCut : p2.Y - centerToCut);
            p4 = isHorizontal
                ? new Point(p4.X, p4.Y - revitTail)
                : new Point(p4.X + revitTail, p4.Y);

            // The segment's direction is reversed when the first covered bar is a left bar
            // (horizontal) or a bottom bar (vertical). Only the first bar is checked, and the end
            // points stay the same.
            var isReverse = false;

            if (isHorizontal)
            {
                if (CoveredRodsNumbers[0].RebarData.IsLeftRebar)
                    isReverse = true;
            }
            else
            {
                if (CoveredRodsNumbers[0].RebarData.IsBottomRebar)
                    isReverse = true;
            }

            RevitCurvesRevitHooks.Add(isReverse
                ? new ShapeDrawingItem(ShapeDrawingCurveType.Line, p4, p3)
                : new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3, p4));
        }

        /// <summary>
        /// Preview of an S-shaped bar: each bar gets a half-turn arc, on opposite sides, and the
        /// arcs are joined by legs of tail length and one crossing line. Unlike the C shape it
        /// takes no side flag.
        /// </summary>
        private void GenerateTwoSShapedForPreview(bool isHorizontal)
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;

            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var tailLength = GetTailLength(true);

            #region Левый повернут к хомуту
            // Around the first bar, p3 and p6 lie on either side along X (horizontal) or Y
            // (vertical), with p5 between them, so p3-p5-p6 wraps the bar. Both p4 and p7 hang
            // tailLength away in the same direction, minus Y or plus X.
            var p3 = isHorizontal
                ? new Point(p1.X + wCenterToCut, p1.Y)
                : new Point(p1.X, p1.Y + wCenterToCut);
            var p4 = isHorizontal ? new Point(p3.X, p3.Y - tailLength) : new Point(p3.X + tailLength, p3.Y);
            var p5 = isHorizontal ? new Point(p1.X, p1.Y + wCenterToCut) : new Point(p1.X - wCenterToCut, p1.Y);
            var p6 = isHorizontal
                ? new Point(p1.X - wCenterToCut, p1.Y)
                : new Point(p1.X, p1.Y - wCenterToCut);
            var p7 = isHorizontal ? new Point(p6.X, p6.Y - tailLength) : new Point(p6.X + tailLength, p6.Y);
            #endregion

            #region Правый повернут к хомуту
            // Around the second bar the tails go the other way (plus Y or minus X). p10 lies on
            // the side of p2 opposite to where p5 lies at p1, which gives the reverse turn of the
            // S.
            var p8 = isHorizontal
                ? new Point(p2.X + wCenterToCut, p2.Y)
                : new Point(p2.X, p2.Y + wCenterToCut);
            var p9 = isHorizontal ? new Point(p8.X, p8.Y + tailLength) : new Point(p8.X - tailLength, p8.Y);
            var p10 = isHorizontal
                ? new Point(p2.X, p2.Y - wCenterToCut)
                : new Point(p2.X + wCenterToCut, p2.Y);
            var p11 = isHorizontal
                ? new Point(p2.X - wCenterToCut, p2.Y)
                : new Point(p2.X, p2.Y - wCenterToCut);
            var p12 = isHorizontal ? new Point(p11.X, p11.Y + tailLength) : new Point(p11.X - tailLength, p11.Y);
            #endregion
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p4, p3));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3, p5, p6));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p7));
            // The crossing line joins the tail end beside p6 on the first bar to the tail end
            // beside p8 on the second, linking the two opposite arcs.
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p7, p9));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p9, p8));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p8, p10, p11));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p11, p12));
        }

        /// <summary>
        /// Revit sketch-hook S shape. It uses rounded bar centers and contact points p3 and p8 on
        /// opposite faces. Arc ends are offset by centerToCut from the SShapedWithSketchHook bend
        /// diameter, tails are three model diameters long, and the first bar's diameter is used for
        /// both bars.
        /// </summary>
        private void GenerateTwoSShapedForRevitSketchHook(bool isHorizontal)
        {
            var p1 = MathUtils
                .GetRounded(CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset, 0);
            var p2 = MathUtils
                .GetRounded(CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset, 0);

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;

            var w1Diam = CoveredRodsNumbers[0].RebarData.Diameter;
            var centerToCut = GetCenterLineOffsetForRevit(RebarNamedShape.SShapedWithSketchHook, CoveredRodsNumbers[0], false);
            var tailLength = GetTailLength(false);
            
            var p3 = isHorizontal
                ? new Point(p1.X, p1.Y + w1Diam / 2 + thisRebarDiam / 2)
                : new Point(p1.X - (w1Diam / 2 + thisRebarDiam / 2), p1.Y);
            // In the horizontal case, p4 and p6 sit centerToCut below p3 and to its right and
            // left, and both tails then go down. In the vertical case they sit to the right of p3,
            // one up and one down, and the tails go right.
            var p4 = isHorizontal ? new Point(p3.X + centerToCut, p3.Y - centerToCut) : new Point(p3.X + centerToCut, p3.Y + centerToCut);
            var p5 = isHorizontal ? new Point(p4.X, p4.Y - tailLength) : new Point(p4.X + tailLength, p4.Y);
            var p6 = isHorizontal ? new Point(p3.X - centerToCut, p3.Y - centerToCut) : new Point(p3.X + centerToCut, p3.Y - centerToCut);
            var p7 = isHorizontal ? new Point(p6.X, p6.Y - tailLength) : new Point(p6.X + tailLength, p6.Y);
            
            var p8 = isHorizontal
                ? new Point(p2.X, p2.Y - (w1Diam / 2 + thisRebarDiam / 2))
                : new Point(p2.X + (w1Diam / 2 + thisRebarDiam / 2), p2.Y);
            var p9 = isHorizontal ? new Point(p8.X - centerToCut, p8.Y + centerToCut) : new Point(p8.X - centerToCut, p8.Y - centerToCut);
            var p10 = isHorizontal ? new Point(p8.X + centerToCut, p8.Y + centerToCut) : new Point(p8.X - centerToCut, p8.Y + centerToCut);
            var p11 = isHorizontal ? new Point(p10.X, p10.Y + tailLength) : new Point(p10.X - tailLength, p10.Y);
            var p12 = isHorizontal ? new Point(p9.X, p9.Y + tailLength) : new Point(p9.X - tailLength, p9.Y);
            
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p5, p4));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p4, p3, p6));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p7));
            
            // Between the two arcs the chain runs from p7 to p11 and then from p11 back down to
            // p10. The connector therefore reaches the tail end on the second bar's far side
            // before running along that leg to the arc start.
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p7, p11));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p11, p10));

            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p10, p8, p9));
            RevitCurvesSketchHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p9, p12));
        }

        /// <summary>
        /// Revit-hook S shape reduced to three straight lines: a leg beside the first bar, a
        /// diagonal, and a leg beside the second bar. The legs start centerToCut sideways from the
        /// contact points p3 and p4 and are tailLength long.
        /// </summary>
        private void GenerateTwoSShapedForRevitRevitHook(bool isHorizontal)
        {
            var p1 = MathUtils
                .GetRounded(CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset, 0);
            var p2 = MathUtils
                .GetRounded(CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset, 0);

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;

            var w1Diam = CoveredRodsNumbers[0].RebarData.Diameter;
            var centerToCut = GetCenterLineOffsetForRevit(RebarNamedShape.SShapedWithRevitHook, CoveredRodsNumbers[0], false);
            var tailLength = GetTailLength(false);
            
            var p3 = isHorizontal
                ? new Point(p1.X, p1.Y + w1Diam / 2 + thisRebarDiam / 2)
                : new Point(p1.X - (w1Diam / 2 + thisRebarDiam / 2), p1.Y);
            var p4 = isHorizontal
                ? new Point(p2.X, p2.Y - (w1Diam / 2 + thisRebarDiam / 2))
                : new Point(p2.X + (w1Diam / 2 + thisRebarDiam / 2), p2.Y);
            // Horizontal: p5 is left of p3 and its leg goes down, while p7 is right of p4 and its
            // leg goes up. This is what makes the middle segment p6-p8 cross between the bars.
            var p5 = isHorizontal ? new Point(p3.X - centerToCut, p3.Y) : new Point(p3.X, p3.Y - centerToCut);
            var p6 = isHorizontal ? new Point(p5.X, p5.Y - tailLength) : new Point(p5.X + tailLength, p5.Y);
            var p7 = isHorizontal ? new Point(p4.X + centerToCut, p4.Y) : new Point(p4.X, p4.Y + centerToCut);
            var p8 = isHorizontal ? new Point(p7.X, p7.Y + tailLength) : new Point(p7.X - tailLength, p7.Y);
            
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p5, p6));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p8));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p8, p7));
        }
        
        /// <summary>
        /// Preview of a three-bar shape whose middle bar lies left or right of the outer two. The
        /// two legs follow the lines p1-p2 and p2-p3, so every offset and tail is split by those
        /// lines' angles to the horizontal.
        /// </summary>
        private void GenerateThreeHorizontalForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            // This flag mirrors all X offsets. A middle bar with any position other than Left
            // takes the other branch.
            var isMiddleLeft = CoveredRodsNumbers[1].RebarData.RelativeWorkRebarPosition ==
                               RelativeWorkRebarPosition.Left;

            var tailLength = GetTailLength(true);
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);

            // ang1 is the angle of p1-p2 from the horizontal, between 0 and π/2 because of the
            // absolute values. Example: p1 (0,100) and p2 (-100,0) give ang1 = π/4. Equal X values
            // give an infinite ratio and π/2; identical points give NaN.
            var ang1 = Math.Atan(Math.Abs(p1.Y - p2.Y) / Math.Abs(p1.X - p2.X));
            // cos(ang11) equals sin(ang1), so each pair below splits a length into horizontal and
            // vertical parts. With ang1 = π/4 and an offset of 14, both parts are about 9.9.
            var ang11 = Math.PI / 2 - ang1;
            var tailWidth1 = tailLength * Math.Cos(ang1);
            var tailHeight1 = tailLength * Math.Cos(ang11);
            var side1CenterCut1 = wCenterToCut * Math.Cos(ang1);
            var side1CenterCut2 = wCenterToCut * Math.Cos(ang11);

            #region Левый повернут к хомуту

            var p5 = isMiddleLeft ? new Point(p1.X + side1CenterCut2, p1.Y - side1CenterCut1) : new Point(p1.X - side1CenterCut2, p1.Y - side1CenterCut1);
            var p6 = isMiddleLeft ? new Point(p5.X - tailWidth1, p5.Y - tailHeight1) : new Point(p5.X + tailWidth1, p5.Y - tailHeight1);
            // p7 lies 1.1 times the offset from p1, while p5 and p8 lie at exactly the offset. The
            // three-point arc through them is therefore not centered exactly on the bar.
            var p7 = isMiddleLeft ? new Point(p1.X + side1CenterCut1 * 1.1, p1.Y + side1CenterCut2 * 1.1) : new Point(p1.X - side1CenterCut1 * 1.1, p1.Y + side1CenterCut2 * 1.1);
            var p8 = isMiddleLeft ? new Point(p1.X - side1CenterCut2, p1.Y + side1CenterCut1) : new Point(p1.X + side1CenterCut2, p1.Y + side1CenterCut1);
            #endregion

            // The middle bar uses its own diameter. p13 ends the first leg on its circle, offset
            // the same way as p8 is from p1.
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var side2CenterCut1 = wCenterToCut * Math.Cos(ang1);
            var side2CenterCut2 = wCenterToCut * Math.Cos(ang11);
            var p13 = isMiddleLeft ? new Point(p2.X - side2CenterCut2, p2.Y + side2CenterCut1) : new Point(p2.X + side2CenterCut2, p2.Y + side2CenterCut1);

            #region Правый повернут к хомуту
            // ang2 is the angle of p2-p3 from the horizontal. From here the side parts are
            // recomputed with it, first for the middle bar and then for the third.
            var ang2 = Math.Atan(Math.Abs(p3.Y - p2.Y) / Math.Abs(p3.X - p2.X));
            var ang22 = Math.PI / 2 - ang2;
            var tailWidth2 = tailLength * Math.Cos(ang2);
            var tailHeight2 = tailLength * Math.Cos(ang22);
            side2CenterCut1 = wCenterToCut * Math.Cos(ang2);
            side2CenterCut2 = wCenterToCut * Math.Cos(ang22);
            // p14 is the midpoint of the middle arc, taken straight along X by the full offset. It
            // lies between p13 on the first leg and p15 on the second.
            var p14 = isMiddleLeft ? new Point(p2.X - wCenterToCut, p2.Y) : new Point(p2.X + wCenterToCut, p2.Y);
            var p15 = isMiddleLeft ? new Point(p2.X - side2CenterCut2, p2.Y - side2CenterCut1) : new Point(p2.X + side2CenterCut2, p2.Y - side2CenterCut1);

            // The third bar's arc and tail mirror the first: p16 starts it from the second leg,
            // p17 is its midpoint scaled by 1.1, and p19 is the tail end, split by ang2.
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            side2CenterCut1 = wCenterToCut * Math.Cos(ang2);
            side2CenterCut2 = wCenterToCut * Math.Cos(ang22);
            var p16 = isMiddleLeft ? new Point(p3.X - side2CenterCut2, p3.Y - side2CenterCut1) : new Point(p3.X + side2CenterCut2, p3.Y - side2CenterCut1);
            var p17 = isMiddleLeft ? new Point(p3.X + side2CenterCut1 * 1.1, p3.Y - side2CenterCut2 * 1.1) : new Point(p3.X - side2CenterCut1 * 1.1, p3.Y - side2CenterCut2 * 1.1);
            var p18 = isMiddleLeft ? new Point(p3.X + side2CenterCut2, p3.Y + side2CenterCut1) : new Point(p3.X - side2CenterCut2, p3.Y + side2CenterCut1);
            var p19 = isMiddleLeft ? new Point(p18.X - tailWidth2, p18.Y + tailHeight2) : new Point(p18.X + tailWidth2, p18.Y + tailHeight2);
            #endregion

            // Chain: tail, arc at bar one, leg, arc at the middle bar, leg, arc at bar three,
            // tail; each item starts at the previous end.
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p5));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p5, p7, p8));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p8, p13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p13, p14, p15));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p15, p16));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p16, p17, p18));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p18, p19));
        }

        /// <summary>
        /// Revit version of the three-bar horizontal shape. Only the two legs are produced; they
        /// meet at p7 beside the middle bar and end at p6 and p8 near the outer bars. Offsets use
        /// the Triangular bar type through GetCenterLineOffsetForRevit.
        /// </summary>
        private void GenerateThreeHorizontalForRevit()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var isMiddleLeft = CoveredRodsNumbers[1].RebarData.RelativeWorkRebarPosition ==
                               RelativeWorkRebarPosition.Left;

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;
            var w1Diam = CoveredRodsNumbers[0].RebarData.Diameter;

            // p4 lies along (cos, sin) of ang1 from p1, at half the working diameter plus half
            // this diameter. p5 is a perpendicular step of centerToCut from p4, and p6 a further
            // half diameter along the leg direction.
            var ang1 = Math.Atan(Math.Abs(p1.Y - p2.Y) / Math.Abs(p1.X - p2.X));
            var side1point = (w1Diam / 2 + thisRebarDiam / 2) * Math.Cos(ang1);
            var topHeight = (w1Diam / 2 + thisRebarDiam / 2) * Math.Sin(ang1);

            var p4 = isMiddleLeft ? new Point(p1.X + side1point, p1.Y + topHeight) : new Point(p1.X - side1point, p1.Y + topHeight);

            var wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[0], false);
            side1point = wCenterToCut * Math.Cos(ang1);
            topHeight = wCenterToCut * Math.Sin(ang1);
            var p5 = isMiddleLeft ? new Point(p4.X - topHeight, p4.Y + side1point) : new Point(p4.X + topHeight, p4.Y + side1point);
            side1point = thisRebarDiam / 2 * Math.Cos(ang1);
            topHeight = thisRebarDiam / 2 * Math.Sin(ang1);
            var p6 = isMiddleLeft ? new Point(p5.X + side1point, p5.Y + topHeight) : new Point(p5.X - side1point, p5.Y + topHeight);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[1], false);
            // Horizontal distance from the middle bar at which a leg at angle ang1 passes
            // centerToCut away from it: centerToCut / sin(ang1). Example: 16 at ang1 = π/6 gives
            // 32. A horizontal p1-p2 line (ang1 = 0) makes it infinite.
            var t21cut = wCenterToCut / Math.Sin(ang1);
            var p7 = isMiddleLeft ? new Point(p2.X - t21cut, p2.Y) : new Point(p2.X + t21cut, p2.Y);
            
            
            // The third bar repeats the construction with ang2 and its own diameter. It reuses p4
            // and p5 and mirrors the Y direction, giving the end p8.
            var ang2 = Math.Atan(Math.Abs(p3.Y - p2.Y) / Math.Abs(p3.X - p2.X));
            w1Diam = CoveredRodsNumbers[2].RebarData.Diameter;
            side1point = (w1Diam / 2 + thisRebarDiam / 2) * Math.Cos(ang2);
            topHeight = (w1Diam / 2 + thisRebarDiam / 2) * Math.Sin(ang2);
            p4 = isMiddleLeft ? new Point(p3.X + side1point, p3.Y - topHeight) : new Point(p3.X - side1point, p3.Y - topHeight);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[2], false);
            side1point = wCenterToCut * Math.Cos(ang2);
            topHeight = wCenterToCut * Math.Sin(ang2);
            p5 = isMiddleLeft ? new Point(p4.X - topHeight, p4.Y - side1point) : new Point(p4.X + topHeight, p4.Y - side1point);
            side1point = thisRebarDiam / 2 * Math.Cos(ang2);
            topHeight = thisRebarDiam / 2 * Math.Sin(ang2);
            var p8 = isMiddleLeft ? new Point(p5.X + side1point, p5.Y - topHeight) : new Point(p5.X - side1point, p5.Y - topHeight);
            
            // Only these two lines are added, to RevitCurvesRevitHooks; the sketch-hook list stays
            // empty for three-bar shapes.
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p7));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p7, p8));
        }

        /// <summary>
        /// Vertical counterpart of the three-bar preview: the middle bar lies above or below the
        /// outer bars, and this flag mirrors the Y offsets instead of X.
        /// </summary>
        private void GenerateThreeVerticalForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var isMiddleBottom = CoveredRodsNumbers[1].RebarData.RelativeWorkRebarPosition ==
                                 RelativeWorkRebarPosition.Bottom;

            var tailLength = GetTailLength(true);
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);

            // Here ang1 is measured from the vertical, since the ratio is |dx| / |dy|, so the cos
            // and sin parts swap roles compared with the horizontal version. Equal Y values give
            // π/2.
            var ang1 = Math.Atan(Math.Abs(p1.X - p2.X) / Math.Abs(p1.Y - p2.Y));
            var ang11 = Math.PI / 2 - ang1;
            var tailWidth1 = tailLength * Math.Cos(ang1);
            var tailHeight1 = tailLength * Math.Cos(ang11);
            var side1CenterCut2 = wCenterToCut * Math.Cos(ang11);
            var side1CenterCut1 = wCenterToCut * Math.Cos(ang1);

            #region Левый повернут к хомуту

            var p5 = isMiddleBottom ? new Point(p1.X + side1CenterCut1, p1.Y + side1CenterCut2) : new Point(p1.X + side1CenterCut1, p1.Y - side1CenterCut2);
            var p6 = isMiddleBottom ? new Point(p5.X + tailHeight1, p5.Y - tailWidth1) : new Point(p5.X + tailHeight1, p5.Y + tailWidth1);
            // The midpoint again sits at 1.1 times the offset, on the far side of the bar from p5
            // and p8.
            var p7 = isMiddleBottom ? new Point(p1.X - side1CenterCut2 * 1.1, p1.Y + side1CenterCut1 * 1.1) : new Point(p1.X - side1CenterCut2 * 1.1, p1.Y - side1CenterCut1 * 1.1);
            var p8 = isMiddleBottom ? new Point(p1.X - side1CenterCut1, p1.Y - side1CenterCut2) : new Point(p1.X - side1CenterCut1, p1.Y + side1CenterCut2);
            #endregion

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var side2CenterCut1 = wCenterToCut * Math.Cos(ang1);
            var side2CenterCut2 = wCenterToCut * Math.Cos(ang11);
            var p13 = isMiddleBottom ? new Point(p2.X - side2CenterCut1, p2.Y - side2CenterCut2) : new Point(p2.X - side2CenterCut1, p2.Y + side2CenterCut2);

            #region Правый повернут к хомуту
            // In this preview ang2 for p2-p3 is also taken from the vertical.
            var ang2 = Math.Atan(Math.Abs(p2.X - p3.X) / Math.Abs(p3.Y - p2.Y));
            var ang22 = Math.PI / 2 - ang2;
            var tailWidth2 = tailLength * Math.Cos(ang2);
            var tailHeight2 = tailLength * Math.Cos(ang22);
            side2CenterCut2 = wCenterToCut * Math.Cos(ang22);
            side2CenterCut1 = wCenterToCut * Math.Cos(ang2);
            // The middle arc's midpoint p14 lies straight along Y from p2, below it when the
            // middle bar is at the bottom.
            var p14 = isMiddleBottom ? new Point(p2.X, p2.Y - wCenterToCut) : new Point(p2.X, p2.Y + wCenterToCut);
            var p15 = isMiddleBottom ? new Point(p2.X + side2CenterCut1, p2.Y - side2CenterCut2) : new Point(p2.X + side2CenterCut1, p2.Y + side2CenterCut2);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            side2CenterCut2 = wCenterToCut * Math.Cos(ang22);
            side2CenterCut1 = wCenterToCut * Math.Cos(ang2);
            var p16 = isMiddleBottom ? new Point(p3.X + side2CenterCut1, p3.Y - side2CenterCut2) : new Point(p3.X + side2CenterCut1, p3.Y + side2CenterCut2);
            var p17 = isMiddleBottom ? new Point(p3.X + side2CenterCut2 * 1.1, p3.Y + side2CenterCut1 * 1.1) : new Point(p3.X + side2CenterCut2 * 1.1, p3.Y - side2CenterCut1 * 1.1);
            var p18 = isMiddleBottom ? new Point(p3.X - side2CenterCut1, p3.Y + side2CenterCut2) : new Point(p3.X - side2CenterCut1, p3.Y - side2CenterCut2);
            var p19 = isMiddleBottom ? new Point(p18.X - tailHeight2, p18.Y - tailWidth2) : new Point(p18.X - tailHeight2, p18.Y + tailWidth2);
            #endregion

            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p5));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p5, p7, p8));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p8, p13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p13, p14, p15));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p15, p16));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p16, p17, p18));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p18, p19));
        }

        /// <summary>
        /// Revit two-leg version of the three-bar vertical shape, built like the horizontal one
        /// with the offsets turned a quarter. p6 lies near bar one, p7 beside the middle bar and p8
        /// near bar three.
        /// </summary>
        private void GenerateThreeVerticalForRevit()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var isMiddleBottom = CoveredRodsNumbers[1].RebarData.RelativeWorkRebarPosition ==
                                 RelativeWorkRebarPosition.Bottom;

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;
            var w1Diam = CoveredRodsNumbers[0].RebarData.Diameter;

            var ang1 = Math.Atan(Math.Abs(p1.X - p2.X) / Math.Abs(p1.Y - p2.Y));
            var side1point = (w1Diam / 2 + thisRebarDiam / 2) * Math.Cos(ang1);
            var topHeight = (w1Diam / 2 + thisRebarDiam / 2) * Math.Sin(ang1);

            var p4 = isMiddleBottom ? new Point(p1.X - topHeight, p1.Y + side1point) : new Point(p1.X - topHeight, p1.Y - side1point);
            var wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[0], false);
            side1point = wCenterToCut * Math.Cos(ang1);
            topHeight = wCenterToCut * Math.Sin(ang1);
            var p5 = isMiddleBottom ? new Point(p4.X - side1point, p4.Y - topHeight) : new Point(p4.X - side1point, p4.Y + topHeight);
            side1point = thisRebarDiam / 2 * Math.Cos(ang1);
            topHeight = thisRebarDiam / 2 * Math.Sin(ang1);
            var p6 = isMiddleBottom ? new Point(p5.X - topHeight, p5.Y + side1point) : new Point(p5.X - topHeight, p5.Y - side1point);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[1], false);
            // Vertical distance from the middle bar that keeps the leg centerToCut away from it:
            // centerToCut / sin(ang1).
            topHeight = wCenterToCut / Math.Sin(ang1);
            var p7 = isMiddleBottom ? new Point(p2.X, p2.Y - topHeight) : new Point(p2.X, p2.Y + topHeight);
            
            
            var ang2 = Math.Atan(Math.Abs(p3.Y - p2.Y) / Math.Abs(p3.X - p2.X));
            w1Diam = CoveredRodsNumbers[2].RebarData.Diameter;
            side1point = (w1Diam / 2 + thisRebarDiam / 2) * Math.Cos(ang2);
            topHeight = (w1Diam / 2 + thisRebarDiam / 2) * Math.Sin(ang2);
            p4 = isMiddleBottom ? new Point(p3.X + topHeight, p3.Y + side1point) : new Point(p3.X + topHeight, p3.Y - side1point);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Triangular, CoveredRodsNumbers[2], false);
            side1point = wCenterToCut * Math.Cos(ang2);
            topHeight = wCenterToCut * Math.Sin(ang2);
            p5 = isMiddleBottom ? new Point(p4.X + side1point, p4.Y - topHeight) : new Point(p4.X + side1point, p4.Y + topHeight);
            side1point = thisRebarDiam / 2 * Math.Cos(ang2);
            topHeight = thisRebarDiam / 2 * Math.Sin(ang2);
            var p8 = isMiddleBottom ? new Point(p5.X + topHeight, p5.Y + side1point) : new Point(p5.X + topHeight, p5.Y - side1point);
            
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p6, p7));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p7, p8));
        }
        
        /// <summary>
        /// Preview of a closed four-bar girth with both hooks at the bar with index 2. From the
        /// offsets, index 2 is top-right, 0 is top-left, 1 is bottom-left and 3 is bottom-right (Y
        /// upward). The path runs along the top, left, bottom and right sides and back to index 2.
        /// </summary>
        private void GenerateHorizontalRectangularGirthForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var p4 = CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset;

            // With a different top diameter, p2 and p4 are moved along X by half the difference,
            // unless index 0 (for p2) or index 2 (for p4) is a corner bar. Example: working 20 and
            // top 25 give -2.5, so p2 moves left 2.5 and p4 moves right 2.5.
            if (AnotherTopDiameter)
            {
                if (!CoveredRodsNumbers[0].RebarData.IsCornerRebar)
                    p2.X += (WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm) / 2;
                if (!CoveredRodsNumbers[2].RebarData.IsCornerRebar)
                    p4.X -= (WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm) / 2;
            }

            var tailLength = GetTailLength(true);
            // Tails leave at 45 degrees, split equally over X and Y: a tail of 24 becomes about
            // 16.97 on each axis.
            var tailWidthHeight = tailLength * Math.Cos(Math.PI / 4);
            
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);

            // p3_9 sits on the index-2 bar's circle at minus 45 degrees, p3_11 at 22.5 degrees
            // (π/8) and p3_12 straight above. The first hook arc therefore turns from the lower
            // right up to the top, with its midpoint halfway between.
            var fw9CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw9CenterCut2 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw9CenterCut3 = wCenterToCut * Math.Sin(Math.PI / 8);
            var p3_9 = new Point(p3.X + fw9CenterCut1, p3.Y - fw9CenterCut1);
            // The tail end goes down and left from p3_9.
            var p3_10 = new Point(p3_9.X - tailWidthHeight, p3_9.Y - tailWidthHeight);
            var p3_11 = new Point(p3.X + fw9CenterCut2, p3.Y + fw9CenterCut3);
            var p3_12 = new Point(p3.X, p3.Y + wCenterToCut);
            
            // Each other corner gets a quarter arc at its own offset: start, a 45-degree midpoint,
            // end.
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var fw1CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p1_13 = new Point(p1.X, p1.Y + wCenterToCut);
            var p1_14 = new Point(p1.X - fw1CenterCut1, p1.Y + fw1CenterCut1);
            var p1_15 = new Point(p1.X - wCenterToCut, p1.Y);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var fw2CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p2_16 = new Point(p2.X - wCenterToCut, p2.Y);
            var p2_17 = new Point(p2.X - fw2CenterCut1, p2.Y - fw2CenterCut1);
            var p2_18 = new Point(p2.X, p2.Y - wCenterToCut);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[3]);
            var fw4CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p4_19 = new Point(p4.X, p4.Y - wCenterToCut);
            var p4_20 = new Point(p4.X + fw4CenterCut1, p4.Y - fw4CenterCut1);
            var p4_21 = new Point(p4.X + wCenterToCut, p4.Y);
            
            // The closing hook at index 2 runs from straight right (0 degrees) through 67.5 to 135
            // degrees. Its tail also goes down and left, so both tails point the same way.
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            var fw3CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw3CenterCut2 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw3CenterCut3 = wCenterToCut * Math.Sin(Math.PI / 8);

            var p3_22 = new Point(p3.X + wCenterToCut, p3.Y);
            var p3_23 = new Point(p3.X + fw3CenterCut3, p3.Y + fw3CenterCut2);
            var p3_24 = new Point(p3.X - fw3CenterCut1, p3.Y + fw3CenterCut1);
            var p3_25 = new Point(p3_24.X - tailWidthHeight, p3_24.Y - tailWidthHeight);
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_10, p3_9));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_9, p3_11, p3_12));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_12, p1_13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p1_13, p1_14, p1_15));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p1_15, p2_16));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p2_16, p2_17, p2_18));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_18, p4_19));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p4_19, p4_20, p4_21));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p4_21, p3_22));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_22, p3_23, p3_24));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_24, p3_25));
        }
        
        /// <summary>
        /// Vertical girth preview with the same eleven-item chain and no top-diameter correction.
        /// From the offsets, index 2 is top-left, 0 is bottom-left, 1 is bottom-right and 3 is
        /// top-right, and both hooks are at index 2.
        /// </summary>
        private void GenerateVerticalRectangularGirthForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var p4 = CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset;
            
            var tailLength = GetTailLength(true);
            var tailWidthHeight = tailLength * Math.Cos(Math.PI / 4);
            
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            var fw9CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw9CenterCut2 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw9CenterCut3 = wCenterToCut * Math.Sin(Math.PI / 8);
            // The first hook arc at index 2 runs from 45 degrees (upper right) through 112.5 to
            // 180 degrees, and its tail goes down and right.
            var p3_9 = new Point(p3.X + fw9CenterCut1, p3.Y + fw9CenterCut1);
            var p3_10 = new Point(p3_9.X + tailWidthHeight, p3_9.Y - tailWidthHeight);
            var p3_11 = new Point(p3.X - fw9CenterCut3, p3.Y + fw9CenterCut2);
            var p3_12 = new Point(p3.X - wCenterToCut, p3.Y);
            
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var fw1CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p1_13 = new Point(p1.X - wCenterToCut, p1.Y);
            var p1_14 = new Point(p1.X - fw1CenterCut1, p1.Y - fw1CenterCut1);
            var p1_15 = new Point(p1.X, p1.Y - wCenterToCut);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var fw2CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p2_16 = new Point(p2.X, p2.Y - wCenterToCut);
            var p2_17 = new Point(p2.X + fw2CenterCut1, p2.Y - fw2CenterCut1);
            var p2_18 = new Point(p2.X + wCenterToCut, p2.Y);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[3]);
            
            var fw4CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var p4_19 = new Point(p4.X + wCenterToCut, p4.Y);
            var p4_20 = new Point(p4.X + fw4CenterCut1, p4.Y + fw4CenterCut1);
            var p4_21 = new Point(p4.X, p4.Y + wCenterToCut);
            
            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            
            var fw3CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw3CenterCut2 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw3CenterCut3 = wCenterToCut * Math.Sin(Math.PI / 8);

            // Closing hook: from straight up (90 degrees) through 157.5 to 225 degrees, with the
            // tail again going down and right.
            var p3_22 = new Point(p3.X, p3.Y + wCenterToCut);
            var p3_23 = new Point(p3.X - fw3CenterCut2, p3.Y + fw3CenterCut3);
            var p3_24 = new Point(p3.X - fw3CenterCut1, p3.Y - fw3CenterCut1);
            var p3_25 = new Point(p3_24.X + tailWidthHeight, p3_24.Y - tailWidthHeight);
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_10, p3_9));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_9, p3_11, p3_12));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_12, p1_13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p1_13, p1_14, p1_15));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p1_15, p2_16));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p2_16, p2_17, p2_18));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_18, p4_19));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p4_19, p4_20, p4_21));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p4_21, p3_22));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_22, p3_23, p3_24));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_24, p3_25));
        }

        /// <summary>
        /// Revit girth as four straight lines on rounded bar centers. The loop is open at index 2,
        /// where p9 and p15 sit half a bar diameter apart along different axes. Offsets come from
        /// the Girth bar type, with the corner-touch reduction in GetCenterLineOffsetForRevit.
        /// </summary>
        private void GenerateRectangularGirthForRevitWithoutHooks(bool isHorizontal)
        {
            var p1 = MathUtils
                .GetRounded(CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset, 0);
            var p2 = MathUtils
                .GetRounded(CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset, 0);
            var p3 = MathUtils
                .GetRounded(CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset, 0);
            var p4 = MathUtils
                .GetRounded(CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset, 0);

            // The top-diameter shift is applied only to the horizontal girth, with the same corner
            // rules as the preview.
            if (isHorizontal)
            {
                if (AnotherTopDiameter)
                {
                    if (!CoveredRodsNumbers[0].RebarData.IsCornerRebar)
                        p2.X += (WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm) / 2;

                    if (!CoveredRodsNumbers[2].RebarData.IsCornerRebar)
                        p4.X -= (WorkingRebarBarType.ModelDiameterMm - TopDiameter.ModelDiameterMm) / 2;
                }
            }

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;

            var wCenterToCut9 = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[2], true);
            // For horizontal, p9 is moved diagonally out from index 2 and then half this bar's
            // diameter further along X, while p15 takes the extra half diameter along Y. Vertical
            // swaps the extra step's axis and direction.
            var p9 = isHorizontal
                ? new Point(p3.X + wCenterToCut9 + thisRebarDiam / 2, p3.Y + wCenterToCut9)
                : new Point(p3.X - wCenterToCut9, p3.Y + wCenterToCut9 + thisRebarDiam / 2);
            var wCenterToCut1 = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[0], true);
            // p10, p11 and p13 are the other corners, each moved diagonally outward by its own
            // offset. The horizontal layout puts index 0 top-left, 1 bottom-left and 3
            // bottom-right; the vertical one puts 0 bottom-left, 1 bottom-right and 3 top-right.
            var p10 = isHorizontal
                ? new Point(p1.X - wCenterToCut1, p1.Y + wCenterToCut1)
                : new Point(p1.X - wCenterToCut1, p1.Y - wCenterToCut1);
            var wCenterToCut2 = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[1], true);
            var p11 = isHorizontal
                ? new Point(p2.X - wCenterToCut2, p2.Y - wCenterToCut2)
                : new Point(p2.X + wCenterToCut2, p2.Y - wCenterToCut2);
            var wCenterToCut3 = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[3], true);
            var p13 = isHorizontal
                ? new Point(p4.X + wCenterToCut3, p4.Y - wCenterToCut3)
                : new Point(p4.X + wCenterToCut3, p4.Y + wCenterToCut3);
            var p15 = new Point(
                isHorizontal ? p3.X + wCenterToCut9 : p3.X - wCenterToCut9 - thisRebarDiam / 2,
                isHorizontal ? p3.Y + wCenterToCut9 + thisRebarDiam / 2 : p3.Y + wCenterToCut9);
            
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p9, p10));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p10, p11));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p11, p13));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p13, p15));
        }

        /// <summary>
        /// Preview of a girth turned 45 degrees, a diamond through four bars. From the offsets,
        /// index 1 is the top vertex and carries both hooks, 0 is left, 3 is bottom and 2 is right;
        /// both tails hang straight down by tailLength.
        /// </summary>
        private void GenerateRectangularGirth45ForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var p4 = CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset;

            var tailLength = GetTailLength(true);

            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var fw2CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw2CenterCut2 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw2CenterCut3 = wCenterToCut * Math.Sin(Math.PI / 8);
            // The first hook starts straight right of index 1 (0 degrees), passes 67.5 degrees and
            // ends at 135, where the leg toward the left bar begins.
            var p2_18 = new Point(p2.X + wCenterToCut, p2.Y);
            var p2_21 = new Point(p2_18.X, p2_18.Y - tailLength);
            var p2_19 = new Point(p2.X + fw2CenterCut3, p2.Y + fw2CenterCut2);
            var p2_20 = new Point(p2.X - fw2CenterCut1, p2.Y + fw2CenterCut1);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var fw1CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            // Left vertex arc from 135 degrees through 180 to 225.
            var p1_17 = new Point(p1.X - fw1CenterCut1, p1.Y + fw1CenterCut1);
            var p1_16 = new Point(p1.X - wCenterToCut, p1.Y);
            var p1_15 = new Point(p1.X - fw1CenterCut1, p1.Y - fw1CenterCut1);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[3]);
            var fw4CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            // Bottom vertex arc from 225 degrees through 270 to 315. p4_23 takes its X from p4_14,
            // which equals p4.X.
            var p4_13 = new Point(p4.X - fw4CenterCut1, p4.Y - fw4CenterCut1);
            var p4_14 = new Point(p4.X, p4.Y - wCenterToCut);
            var p4_23 = new Point(p4_14.X + fw4CenterCut1, p4.Y - fw4CenterCut1);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[2]);
            var fw3CenterCut1 = wCenterToCut * Math.Cos(Math.PI / 4);
            // Right vertex arc from 315 degrees through 0 to 45.
            var p3_11 = new Point(p3.X + fw3CenterCut1, p3.Y - fw3CenterCut1);
            var p3_12 = new Point(p3.X + wCenterToCut, p3.Y);
            var p3_13 = new Point(p3.X + fw3CenterCut1, p3.Y + fw3CenterCut1);

            wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[1]);
            var fw2CenterCut12 = wCenterToCut * Math.Cos(Math.PI / 4);
            var fw2CenterCut22 = wCenterToCut * Math.Cos(Math.PI / 8);
            var fw2CenterCut32 = wCenterToCut * Math.Sin(Math.PI / 8);
            // Closing hook at index 1, from 45 degrees through 112.5 to 180, then the tail
            // straight down from the left side.
            var p2_14 = new Point(p2.X + fw2CenterCut12, p2.Y + fw2CenterCut12);
            var p2_15 = new Point(p2.X - fw2CenterCut32, p2.Y + fw2CenterCut22);
            var p2_16 = new Point(p2.X - wCenterToCut, p2.Y);
            var p2_17 = new Point(p2_16.X, p2_16.Y - tailLength);
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_21, p2_18));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p2_18, p2_19, p2_20));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_20, p1_17));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p1_17, p1_16, p1_15));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p1_15, p4_13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p4_13, p4_14, p4_23));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p4_23, p3_11));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p3_11, p3_12, p3_13));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p3_13, p2_14));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, p2_14, p2_15, p2_16));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p2_16, p2_17));
        }

        /// <summary>
        /// Revit 45-degree girth as four lines on rounded centers. Both ends sit above the index-1
        /// bar, one on each side, and the corners at the other bars are pushed outward along the
        /// axis that runs through each vertex.
        /// </summary>
        private void GenerateRectangularGirth45ForRevitWithoutHooks()
        {
            var p1 = MathUtils
                .GetRounded(CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset, 0);
            var p2 = MathUtils
                .GetRounded(CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset, 0);
            var p3 = MathUtils
                .GetRounded(CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset, 0);
            var p4 = MathUtils
                .GetRounded(CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset, 0);

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;

            var wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[1], true);
            var fw2point = thisRebarDiam / 2 * Math.Cos(Math.PI / 4);
            // Dividing by cos 45 degrees turns the perpendicular offset into the vertical distance
            // at which a 45-degree leg clears the top bar. The end is then moved half this bar's
            // diameter diagonally to the side. Example: an offset of 16 gives about 22.63 upward.
            var fw2yTomove = wCenterToCut / Math.Cos(Math.PI / 4);
            var p8 = new Point(p2.X + fw2point, p2.Y + fw2point + fw2yTomove);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[0], true);
            // sqrt(c² + c²) equals c times √2: the distance along the axis from a vertex bar to
            // where two 45-degree legs offset by c meet. For c = 16 that is about 22.63.
            var point1 = Math.Sqrt(Math.Pow(wCenterToCut, 2) + Math.Pow(wCenterToCut, 2));
            var p13 = new Point(p1.X - point1, p1.Y);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[3], true);
            point1 = Math.Sqrt(Math.Pow(wCenterToCut, 2) + Math.Pow(wCenterToCut, 2));
            var p15 = new Point(p4.X, p4.Y - point1);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[2], true);
            point1 = Math.Sqrt(Math.Pow(wCenterToCut, 2) + Math.Pow(wCenterToCut, 2));
            var p17 = new Point(p3.X + point1, p3.Y);

            wCenterToCut = GetCenterLineOffsetForRevit(RebarNamedShape.Girth, CoveredRodsNumbers[1], true);
            fw2point = thisRebarDiam / 2 * Math.Cos(Math.PI / 4);
            fw2yTomove = wCenterToCut / Math.Cos(Math.PI / 4);
            var p19 = new Point(p2.X - fw2point, p2.Y + fw2point + fw2yTomove);

            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p8, p13));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p13, p15));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p15, p17));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, p17, p19));
        }

        /// <summary>
        /// Circle girth preview. The ring is centered on the origin, with its radius taken from the
        /// first covered bar, so all covered bars are treated as lying on one circle around (0,0).
        /// Two half arcs draw the full ring, then the first and last hook bars each get a half arc
        /// and a straight tail.
        /// </summary>
        private void GenerateCircleGirthForPreview(IList<WorkRebarNumber> rebarNumbersForHooks)
        {
            var wCenterToCut = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var centerCircle = new Point(0, 0);
            var radius = GetDistance(
                centerCircle,
                CoveredRodsNumbers.First().RebarData.FromColumnCenterOffset);

            // Ring points at the top, left, bottom and right, at the radius plus the offset. The
            // arcs go top-left-bottom and bottom-right-top.
            var yn1 = new Point(0, radius + wCenterToCut);
            var yn4 = new Point(-radius - wCenterToCut, 0);
            var yn2 = new Point(0, -radius - wCenterToCut);
            var yn3 = new Point(radius + wCenterToCut, 0);

            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn1, yn4, yn2));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn2, yn3, yn1));

            var tailLength = GetTailLength(true);
            var first = rebarNumbersForHooks.First().RebarData.FromColumnCenterOffset;
            var last = rebarNumbersForHooks.Last().RebarData.FromColumnCenterOffset;

            // first1 is the unit vector from the first hook bar toward the center.
            // MathUtils.Rotate, given 90.01 degrees through DegreeToRadian, yields first2, which
            // places the arc midpoint and sets the tail direction.
            var first1 = centerCircle - first;
            first1.Normalize();
            var first2 = MathUtils.Rotate(first1, 90.01.DegreeToRadian());
            
            // firstP1 lies outside the bar (away from the center), firstP3 inside it and firstP2
            // to the side, so the arc wraps the bar. Example: bar at (100,0) with offset 14 gives
            // firstP1 = (114,0) and firstP3 = (86,0).
            var firstP1 = first - first1 * wCenterToCut;
            var firstP2 = first - first2 * wCenterToCut;
            var firstP3 = first + first1 * wCenterToCut;

            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, firstP1, firstP2, firstP3));
            // The tail leaves the inner point along the rotated direction and is tailLength long.
            var firstP4 = firstP3 + first2 * tailLength;
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, firstP3, firstP4));
            
            // The last hook bar repeats this construction, but its side point and tail use the
            // opposite sign, so the two hooks turn in opposite directions.
            var endPoint1 = centerCircle - last;
            endPoint1.Normalize();
            var endPoint2 = MathUtils.Rotate(endPoint1, 90.01.DegreeToRadian());

            var endP1 = last - endPoint1 * wCenterToCut;
            var endP2 = last + endPoint2 * wCenterToCut;
            var endP3 = last + endPoint1 * wCenterToCut;
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, endP1, endP2, endP3));
            var endP4 = endP3 - endPoint2 * tailLength;
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Line, endP3, endP4));
        }
        
        /// <summary>
        /// Revit circle girth: two arcs that leave a gap near the hook bars. The radius again comes
        /// from the first covered bar, and the ring sits half the working diameter plus half this
        /// bar's model diameter outside it.
        /// </summary>
        private void GenerateCircleGirthForRevit(IList<WorkRebarNumber> rebarNumbersForHooks)
        {
            var centerCircle = new Point(0, 0);
            var radius = GetDistance(
                centerCircle,
                CoveredRodsNumbers.First().RebarData.FromColumnCenterOffset);

            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;
            var workRebarDiam = WorkingRebarBarType.ModelDiameterMm;
            var centerOffset = workRebarDiam / 2 + thisRebarDiam / 2;

            var yn1 = new Point(0, radius + centerOffset);
            var yn4 = new Point(-radius - centerOffset, 0);
            var yn2 = new Point(0, -radius - centerOffset);

            var first = rebarNumbersForHooks.First().RebarData.FromColumnCenterOffset;
            var last = rebarNumbersForHooks.Last().RebarData.FromColumnCenterOffset;
            
            var rad = workRebarDiam / 2 + thisRebarDiam;
            // Angle at the center subtended by a chord of length rad on the bar circle: 2·asin(rad
            // / 2r). Example: r = 200 and rad = 18 give about 0.09 rad (5.2 degrees). When rad
            // exceeds 2r the argument passes 1 and Asin returns NaN.
            var elementsAngle = 2 * Math.Asin(rad / (radius * 2));

            // The ring ends are the last and first hook bars' directions, rotated by minus and
            // plus that angle and scaled to the radius plus centerOffset.
            var first1 = last - centerCircle;
            first1.Normalize();
            first1 = MathUtils.Rotate(first1, -elementsAngle);
            var yn21 = centerCircle + first1 * (radius + centerOffset); 
            
            var first2 = first - centerCircle;
            first2.Normalize();
            first2 = MathUtils.Rotate(first2, elementsAngle);
            var yn41 = centerCircle + first2 * (radius + centerOffset); 
            
            // The first arc runs from the end beside the last hook bar over the top to the left
            // point. The second runs from the left point over the bottom to the end beside the
            // first hook bar.
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn21, yn1, yn4));
            RevitCurvesRevitHooks.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn4, yn2, yn41));
        }

        /// <summary>
        /// Spiral preview: two half arcs through four covered bars, each point pushed outward by
        /// the first bar's offset. The offsets assume index 0 on top, 1 on the left, 2 at the
        /// bottom and 3 on the right. GenerateCurvesForRevit copies these arcs unchanged into
        /// RevitCurvesRevitHooks.
        /// </summary>
        private void GenerateCircleSpiralForPreview()
        {
            var p1 = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
            var p2 = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
            var p3 = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
            var p4 = CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset;

            var w1Offset = GetCenterLineOffset(CoveredRodsNumbers[0]);
            var yn61 = new Point(p1.X, p1.Y + w1Offset);
            var yn62 = new Point(p2.X - w1Offset, p2.Y);
            var yn63 = new Point(p3.X, p3.Y - w1Offset);
            var yn64 = new Point(p4.X + w1Offset, p4.Y);
            
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn61, yn62, yn63));
            PreviewCurves.Add(new ShapeDrawingItem(ShapeDrawingCurveType.Arc, yn63, yn64, yn61));
        }

        /// <summary>
        /// Distance from a working bar center to this bar's centerline when the two touch: half of
        /// each diameter. Example: this bar 8 and a working bar 20 give 4 + 10 = 14.
        /// </summary>
        private double GetCenterLineOffset(WorkRebarNumber workRebarNumber)
        {
            return RebarBarTypeWrapper.ModelDiameterMm / 2 + workRebarNumber.RebarData.Diameter / 2;
        }

        /// <summary>
        /// Половина диаметра перетяжки и проверка, чтобы эти центральные линии были на одном уровне чтобы они не выступали за стык работы
        /// </summary>
        /// <param name="namedShape">Named shape</param>
        /// <param name="workRebarNumber">Working rebar number</param>
        private double GetCenterLineOffsetForRevit(RebarNamedShape namedShape, WorkRebarNumber workRebarNumber, bool touchWorkRebarAtRightCorner)
        {
            // The offset is the larger of the working bar's half diameter and half the bend
            // diameter of the bar type for the named shape, plus half this bar's diameter.
            // Example: working 20, this bar 8, bend diameter 32: 16 > 10, so the offset is 16 + 4
            // = 20.
            var thisRebarDiam = RebarBarTypeWrapper.ModelDiameterMm;
            var w1Diam = workRebarNumber.RebarData.Diameter;
            RebarBarType rebarBarType = RebarBarTypeWrapper.GetRebarBarType(namedShape, false);
            double stirrupTieDiam = rebarBarType.StirrupTieBendDiameter.FtToMm() / 2;
            double centerToCut = w1Diam / 2 > stirrupTieDiam ? w1Diam / 2 + thisRebarDiam / 2 : stirrupTieDiam + thisRebarDiam / 2;

            // With the corner flag, the offset shrinks by sin 45 degrees times the gap between
            // half the bend diameter and the working half diameter. In the example, (16 - 10) ×
            // 0.707 ≈ 4.24, so 20 becomes 15.76. When the working bar's half diameter is larger,
            // the gap is negative and the offset grows instead.
            if (touchWorkRebarAtRightCorner)
            {
                var h = stirrupTieDiam - w1Diam / 2;
                var k = Math.Sin(45.0.DegreeToRadian()) * h;
                centerToCut -= k;
            }

            // Rounded to a whole number with ties away from zero, so 15.76 becomes 16 and 15.5
            // also becomes 16.
            return Math.Round(centerToCut, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Tails are three bar diameters long: nominal for the preview, model for Revit. Example: a
        /// nominal diameter of 8 gives 24.
        /// </summary>
        private double GetTailLength(bool forPreview) =>
            forPreview
                ? RebarBarTypeWrapper.NominalDiameterMm * 3
                : RebarBarTypeWrapper.ModelDiameterMm * 3;

        /// <summary>
        /// Plain Euclidean distance; swapping the two points gives the same result.
        /// </summary>
        private static double GetDistance(Point pt1, Point pt2)
        {
            return Math.Sqrt(Math.Pow(pt2.X - pt1.X, 2) + Math.Pow(pt2.Y - pt1.Y, 2));
        }

        /// <summary>
        /// Protected so subclasses can raise DataGenerated themselves; when nothing is subscribed,
        /// the call does nothing.
        /// </summary>
        protected void InvokeDataGeneratedEvent()
        {
            DataGenerated?.Invoke(this, EventArgs.Empty);
        }
    }
}
