/*
 * Lays out the working rebars of a rectangular beam section in millimetres, with the origin at the
 * section centre. Initialize converts the profile sides from feet and lets CalculateSpacesOnInit
 * pick default counts (one interior bar per full 400 mm of axis-to-axis length) and their gaps.
 * CalculateRebarsPosition then walks WidthSpaces and HeightSpaces out from the corner bars,
 * placing every bar, its number label and the dimension texts. CalculateSpacesByCount rebuilds the
 * gaps from counts set elsewhere but does not move any bar itself; CalculateRebarsPosition does
 * that. Clone copies the base state plus the two private lengths.
 */
namespace elraBex.Models.WorkRebarsPosition
{
    using System;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using ReinforcementAdvancedData;
    using Reinforcement.Common.Models.WorkRebarsPosition;
    using Point = System.Windows.Point;

    /// <summary>
    /// Data for rebars position calculation for rectangular beam
    /// </summary>
    public class RectangularRebarsPosition : BaseWorkRebarsPosition
    {
        /// <summary>
        /// Section width in millimetres, taken from the profile's horizontal line. Every
        /// calculation reads it, and Clone copies it.
        /// </summary>
        private double _horizontalLength;
        /// <summary>
        /// Section height in millimetres, taken from the profile's vertical line.
        /// </summary>
        private double _verticalLength;

        /// <summary>
        /// Parameterless constructor used by Clone. It does not call Initialize, and Clone fills in
        /// the state itself.
        /// </summary>
        private RectangularRebarsPosition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangularRebarsPosition"/> class.
        /// </summary>
        /// <param name="beamReinforcementData">Beam reinforcement value data</param>
        public RectangularRebarsPosition(BeamReinforcementData beamReinforcementData)
            : base(beamReinforcementData)
        {
            // These settings require at least two bars per side (the corners) and use a count step
            // of one. Initialize runs last, so these limits and headers are in place before the
            // first calculation.
            CanEditSpaces = true;
            WidthMinCount = 2;
            HeightMinCount = 2;
            WidthRebarsInterval = 1;
            HeightRebarsInterval = 1;
            WidthRebarsHeader = Language.GetItem("h31");
            HeightRebarsHeader = Language.GetItem("h32");
            Initialize();
        }

        /// <inheritdoc />
        public sealed override void Initialize()
        {
            // Инициализация начальных значений
            try
            {
                var b = BeamReinforcementData;
                // Revit stores lengths in feet. Converting here puts the section sides in the same
                // millimetre units as the covers and the ModelDiameterMm values used below.
                _horizontalLength = b.BeamGeometry.RectangularProfile.HorizontalLine.Length.FtToMm();
                _verticalLength = b.BeamGeometry.RectangularProfile.VerticalLine.Length.FtToMm();

                IsValid = true;

                // Spaces must exist before positions are computed, because CalculateRebarsPosition
                // walks WidthSpaces and HeightSpaces.
                CalculateSpacesOnInit();
                CalculateRebarsPosition();

                // Если продольные стержни установлены в количестве = 2, то должно быть минимум 4 сегмента
                IsEnableEditSpaces = RebarsData.Count > 4;
            }
            catch (Exception exception)
            {
                // Errors are shown to the user and swallowed, leaving whatever state was reached
                // before the failure.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <inheritdoc />
        public override void CalculateRebarsPosition()
        {
            try
            {
                // Получение координат точек осей стержней в прямоугольном сечении балки
                RebarsData.Clear();
                // All output lists are cleared first so that repeated calls do not accumulate
                // entries. Because the IsValid check comes later, an invalid layout ends with
                // empty lists.
                TextBetweenRods.Clear();
                RebarNumberText.Clear();

                var b = BeamReinforcementData;

                var workingRebarDiameter = b.WorkingRebarBarType.ModelDiameterMm;
                // Top bars use WorkingRebarTopDiameter only when WorkingRebarAnotherDiameterOnTop
                // is set; otherwise they share the working diameter.
                var topWorkingRebarDiameter = b.WorkingRebarAnotherDiameterOnTop
                    ? b.WorkingRebarTopDiameter.ModelDiameterMm
                    : workingRebarDiameter;

                // Number labels sit 1.8 diameters from the bar axis, for example 36 mm for a 20 mm
                // bar.
                var horizontalRebarTextInterval = workingRebarDiameter * 1.8;
                var horizontalTopRebarTextInterval = topWorkingRebarDiameter * 1.8;

                if (IsValid == false)
                    return;

                // Координаты точек
                // Крайние стержни
                var posX = _horizontalLength / 2 - (b.SideWorkingRebarCover + (workingRebarDiameter / 2));
                // Each corner axis lies at half the side minus the cover and half a bar. For
                // example, width 600, side cover 25 and diameter 20 give posX = 300 - 35 = 265.
                // Top bars use their own diameter for both x and y.
                var posTopX = _horizontalLength / 2 - (b.SideWorkingRebarCover + (topWorkingRebarDiameter / 2));
                var posY = _verticalLength / 2 - (b.TopWorkingRebarCover + (topWorkingRebarDiameter / 2));
                var posBottomY = _verticalLength / 2 - (b.BottomWorkingRebarCover + (workingRebarDiameter / 2));

                // Угловые верхние стрежни
                var point = new Point(-posTopX, posY);
                // Every corner bar gets number 1. Left labels are shifted right and right labels
                // are shifted left, so all labels fall inside the section.
                var workRebarData = new WorkRebarData(RelativeWorkRebarPosition.TopLeft, topWorkingRebarDiameter, point, 1);
                RebarsData.Add(workRebarData);
                RebarNumberText.Add(new DrawGeometryText(
                    workRebarData.Number.DisplayNumber,
                    new Point(-posTopX + horizontalTopRebarTextInterval, posY),
                    0));

                point = new Point(posTopX, posY);
                workRebarData = new WorkRebarData(RelativeWorkRebarPosition.TopRight, topWorkingRebarDiameter, point, 1);
                RebarsData.Add(workRebarData);
                RebarNumberText.Add(new DrawGeometryText(
                    workRebarData.Number.DisplayNumber,
                    new Point(posTopX - horizontalTopRebarTextInterval, posY),
                    0));

                // Угловые нижние стрежни
                point = new Point(-posX, -posBottomY);
                workRebarData = new WorkRebarData(RelativeWorkRebarPosition.BottomLeft, workingRebarDiameter, point, 1);
                RebarsData.Add(workRebarData);
                RebarNumberText.Add(new DrawGeometryText(
                    workRebarData.Number.DisplayNumber,
                    new Point(-posX + horizontalRebarTextInterval, -posBottomY),
                    0));

                point = new Point(posX, -posBottomY);
                workRebarData = new WorkRebarData(RelativeWorkRebarPosition.BottomRight, workingRebarDiameter, point, 1);
                RebarsData.Add(workRebarData);
                RebarNumberText.Add(new DrawGeometryText(
                    workRebarData.Number.DisplayNumber,
                    new Point(posX - horizontalRebarTextInterval, -posBottomY),
                    0));

                // Верхние внутренние стержни
                var xPos = -posX;
                // With zero or one width space there are no interior bars, and the else branch
                // writes a single clear distance between the corners instead.
                if (WidthSpaces.Count > 1)
                {
                    for (var i = 0; i < WidthSpaces.Count - 1; i++)
                    {
                        var currentSpace = WidthSpaces[i].Space;
                        // Spaces are clear gaps between bar surfaces, so each step adds the gap
                        // plus one diameter. For example, starting from -265 with a 245 gap and 20
                        // mm bars, the first interior bar lands at 0.
                        xPos += currentSpace + workingRebarDiameter;

                        point = new Point(xPos, posY);
                        // Each x gets a top bar and a bottom bar, numbered i + 1 within their
                        // position. Both use posX, and only the top bar takes the top diameter.
                        workRebarData = new WorkRebarData(RelativeWorkRebarPosition.Top, topWorkingRebarDiameter, point, i + 1);
                        RebarsData.Add(workRebarData);

                        // The dimension text for the gap just walked sits half a gap back from the
                        // new bar.
                        TextBetweenRods.Add(new DrawGeometryText(currentSpace, new Point(xPos - (currentSpace / 2), posY), 0));
                        RebarNumberText.Add(new DrawGeometryText(
                            workRebarData.Number.DisplayNumber,
                            new Point(xPos + horizontalTopRebarTextInterval, posY),
                            0));

                        // нижние внутренние стержни
                        point = new Point(xPos, -posBottomY);
                        workRebarData = new WorkRebarData(RelativeWorkRebarPosition.Bottom, workingRebarDiameter, point, i + 1);
                        RebarsData.Add(workRebarData);

                        TextBetweenRods.Add(new DrawGeometryText(currentSpace, new Point(xPos - (currentSpace / 2), -posBottomY), 0));
                        RebarNumberText.Add(new DrawGeometryText(
                            workRebarData.Number.DisplayNumber,
                            new Point(xPos + horizontalRebarTextInterval, -posBottomY),
                            0));
                    }

                    // The last space has no bar after it, so its text is placed half a space past
                    // the last interior bar, on both the top and bottom rows.
                    TextBetweenRods.Add(new DrawGeometryText(
                        WidthSpaces.Last().Space,
                        new Point(
                            xPos + (WidthSpaces.Last().Space / 2),
                            posY),
                        0));
                    TextBetweenRods.Add(new DrawGeometryText(
                        WidthSpaces.Last().Space,
                        new Point(
                            xPos + (WidthSpaces.Last().Space / 2),
                            -posBottomY),
                        0));
                }
                else
                {
                    // This is the clear distance between the corner bars, for example 2 * 265 - 20
                    // = 510.
                    TextBetweenRods.Add(new DrawGeometryText(posX * 2 - workingRebarDiameter, new Point(0, posY), 0));
                    TextBetweenRods.Add(
                        new DrawGeometryText(posX * 2 - workingRebarDiameter, new Point(0, -posBottomY), 0));
                }

                // Внутренние стержни по высоте
                var yPos = -posBottomY;
                // The height is laid out the same way, walking up from the bottom corner axis and
                // placing Left and Right bars at x = -posX and x = posX.
                if (HeightSpaces.Count > 1)
                {
                    for (var i = 0; i < HeightSpaces.Count - 1; i++)
                    {
                        var currentSpace = HeightSpaces[i].Space;
                        yPos += currentSpace + workingRebarDiameter;

                        // левые внутренние стержни
                        point = new Point(-posX, yPos);
                        var topSpaceData = new WorkRebarData(RelativeWorkRebarPosition.Left, workingRebarDiameter, point, i + 1);
                        RebarsData.Add(topSpaceData);

                        // Vertical dimension texts are rotated by -90.
                        TextBetweenRods.Add(new DrawGeometryText(currentSpace, new Point(-posX, yPos - (currentSpace / 2)), -90));
                        RebarNumberText.Add(new DrawGeometryText(
                            topSpaceData.Number.DisplayNumber,
                            new Point(-posX + horizontalRebarTextInterval, yPos),
                            0));

                        // правые внутренние стержни
                        point = new Point(posX, yPos);
                        topSpaceData = new WorkRebarData(RelativeWorkRebarPosition.Right, workingRebarDiameter, point, i + 1);
                        RebarsData.Add(topSpaceData);

                        TextBetweenRods.Add(new DrawGeometryText(currentSpace, new Point(posX, yPos - (currentSpace / 2)), -90));
                        RebarNumberText.Add(new DrawGeometryText(
                            topSpaceData.Number.DisplayNumber,
                            new Point(posX - horizontalRebarTextInterval, yPos),
                            0));
                    }

                    TextBetweenRods.Add(new DrawGeometryText(
                        HeightSpaces.Last().Space,
                        new Point(
                            -posX,
                            yPos + (HeightSpaces.Last().Space / 2)),
                        -90));
                    TextBetweenRods.Add(new DrawGeometryText(
                        HeightSpaces.Last().Space,
                        new Point(
                            posX,
                            yPos + (HeightSpaces.Last().Space / 2)),
                        -90));
                }
                else
                {
                    // posBottomY + posY is the axis distance between the bottom and top corner
                    // bars. Subtracting one working diameter gives the single clear height.
                    TextBetweenRods.Add(new DrawGeometryText(posBottomY + posY - workingRebarDiameter, new Point(posX, 0), -90));
                    TextBetweenRods.Add(new DrawGeometryText(posBottomY + posY - workingRebarDiameter, new Point(-posX, 0), -90));
                }

                // This runs only after RebarsData and the texts are complete, so the transverse
                // shapes are updated from the finished layout.
                UpdateRebarDataInTransverseShapes();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <inheritdoc />
        public override void CalculateSpacesByCount()
        {
            // Rebuilds the gaps from the current WidthRebarsCount and HeightRebarsCount without
            // touching RebarsData.
            var b = BeamReinforcementData;
            var workingRebarDiameter = b.WorkingRebarBarType.ModelDiameterMm;

            // All three edge offsets use the working diameter, including the top one.
            var minHorizontalSideLength = b.SideWorkingRebarCover + (workingRebarDiameter / 2);
            var minVerticalTopLength = b.TopWorkingRebarCover + (workingRebarDiameter / 2);
            var minVerticalBottomLength = b.BottomWorkingRebarCover + (workingRebarDiameter / 2);
            if (IsValid == false)
                return;

            // A count of two or less leaves the list empty, which CalculateRebarsPosition treats
            // as no interior bars.
            WidthSpaces.Clear();
            HeightSpaces.Clear();

            // This is the axis-to-axis distance between the corner bars, for example 600 - 2 * 35
            // = 530.
            var workLength = _horizontalLength - (minHorizontalSideLength * 2);
            var workHeight = _verticalLength - (minVerticalBottomLength + minVerticalTopLength);

            // Стержни по ширине
            if (WidthRebarsCount > 2)
            {
                var horizontalFirstRodCount = WidthRebarsCount - 2;
                var horizontalSegmentsCount = horizontalFirstRodCount + 1;
                // This is the rounded clear gap per segment. For example, a count of 4 gives 2
                // interior bars, 3 segments and round(530 / 3 - 20) = 157.
                var horizontalSegmentLength = (int)Math.Round((workLength / horizontalSegmentsCount) - workingRebarDiameter);
                // This is the total clear length to share out, for example 530 - 3 * 20 = 470.
                var length = workLength - (horizontalSegmentsCount * workingRebarDiameter);

                SpaceBetweenRods previous = null;

                for (var i = 0; i < horizontalSegmentsCount; i++)
                {
                    if (i == horizontalSegmentsCount - 1)
                    {
                        // The last gap absorbs the rounding so that the gaps add up to length, for
                        // example 470 - 2 * 157 = 156, giving 157, 157 and 156.
                        horizontalSegmentLength = (int)Math.Round(length - ((horizontalSegmentsCount - 1) * horizontalSegmentLength));
                    }

                    // Each space is linked to the one before it; the first is linked to null.
                    var space = new SpaceBetweenRods(previous, horizontalSegmentLength, workingRebarDiameter);
                    WidthSpaces.Add(space);
                    previous = space;
                }
            }

            // Стержни по высоте
            if (HeightRebarsCount > 2)
            {
                var verticalFirstSegmentsCount = HeightRebarsCount - 2;
                var verticalSegmentsCount = verticalFirstSegmentsCount + 1;
                // The height uses the same split, with the top and bottom edge offsets removed
                // from the section height.
                var verticalSegRodLength = (int)Math.Round((workHeight / verticalSegmentsCount) - workingRebarDiameter);
                var length = workHeight - (verticalSegmentsCount * workingRebarDiameter);

                SpaceBetweenRods previous = null;

                for (var i = 0; i < verticalSegmentsCount; i++)
                {
                    if (i == verticalSegmentsCount - 1)
                    {
                        verticalSegRodLength = (int)Math.Round(length - ((verticalSegmentsCount - 1) * verticalSegRodLength));
                    }

                    var space = new SpaceBetweenRods(previous, verticalSegRodLength, workingRebarDiameter);
                    HeightSpaces.Add(space);
                    previous = space;
                }
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The copy is built through the private constructor so Initialize is not rerun. The
            // two private lengths are then copied explicitly after the base helpers.
            var result = new RectangularRebarsPosition();
            result.CopyCollectionValuesFrom(this);
            result.CopyValuePropertiesFrom(this);
            result._horizontalLength = _horizontalLength;
            result._verticalLength = _verticalLength;
            return result;
        }

        /// <summary>
        /// Sets the maximum counts, default counts and equal gaps when the layout is first built.
        /// </summary>
        private void CalculateSpacesOnInit()
        {
            var b = BeamReinforcementData;
            var workingRebarDiameter = b.WorkingRebarBarType.ModelDiameterMm;

            var minHorizontalSideLength = b.SideWorkingRebarCover + (workingRebarDiameter / 2);
            var minVerticalTopLength = b.TopWorkingRebarCover + (workingRebarDiameter / 2);
            var minVerticalBottomLength = b.BottomWorkingRebarCover + (workingRebarDiameter / 2);
            if (IsValid == false)
                return;

            WidthSpaces.Clear();
            HeightSpaces.Clear();

            var workLength = _horizontalLength - (minHorizontalSideLength * 2);
            var workHeight = _verticalLength - (minVerticalBottomLength + minVerticalTopLength);

            // Возможное максимальное количество
            WidthMaxCount = (int)((workLength - workingRebarDiameter) / (25 + (workingRebarDiameter / 2)));

            // Стержни по ширине
            if (workLength > 400)
            {
                // WidthMaxCount above divides the length less one diameter by 25 plus half a
                // diameter, for example (530 - 20) / 35 truncated to 14. One interior bar is added
                // per full 400 mm, and only when the length exceeds 400. For example, 530 gives 1
                // interior bar, a count of 3 and 2 segments of round(265 - 20) = 245.
                var horizontalFirstRodCount = (int)(workLength / 400);
                WidthRebarsCount = 2 + horizontalFirstRodCount;
                var horizontalSegmentsCount = horizontalFirstRodCount + 1;
                // Unlike CalculateSpacesByCount, every gap here gets the same rounded value, with
                // no correction on the last gap.
                var horizontalSegRodLength = (int)Math.Round((workLength / horizontalSegmentsCount) - workingRebarDiameter);

                SpaceBetweenRods previous = null;

                for (var i = 0; i < horizontalSegmentsCount; i++)
                {
                    var space = new SpaceBetweenRods(previous, horizontalSegRodLength, workingRebarDiameter);
                    WidthSpaces.Add(space);
                    previous = space;
                }
            }

            // Возможное максимальное количество
            HeightMaxCount = (int)((workHeight - workingRebarDiameter) / (25 + (workingRebarDiameter / 2)));

            // Стержни по высоте
            if (workHeight > 400)
            {
                // When the work height is 400 mm or less, HeightRebarsCount is not set here and
                // HeightSpaces stays empty.
                var verticalFirstSegmentsCount = (int)(workHeight / 400);
                HeightRebarsCount = 2 + verticalFirstSegmentsCount;
                var verticalSegmentsCount = verticalFirstSegmentsCount + 1;
                var verticalSegRodLength = (int)Math.Round((workHeight / verticalSegmentsCount) - workingRebarDiameter);

                SpaceBetweenRods previous = null;

                for (var i = 0; i < verticalSegmentsCount; i++)
                {
                    var space = new SpaceBetweenRods(previous, verticalSegRodLength, workingRebarDiameter);
                    HeightSpaces.Add(space);
                    previous = space;
                }
            }
        }
    }
}
