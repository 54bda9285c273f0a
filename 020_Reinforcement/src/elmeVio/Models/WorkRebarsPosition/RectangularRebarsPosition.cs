/*
 * Lays out working rods around a rectangular column section, in millimetres, with the origin at
 * the section centre. The longer profile side runs along X and the shorter along Y. Initialize
 * converts the profile to rounded millimetres and marks the layout invalid if either length is
 * NaN. It then builds default gaps and places the rods. CalculateRebarsPosition turns the gap
 * lists WidthSpaces and HeightSpaces into rods: four corners first, then intermediate top/bottom
 * pairs, then left/right pairs. It also adds gap labels and rod number labels, and finally
 * notifies the transverse shapes. CalculateSpacesByCount rebuilds the gaps from the rod counts and
 * leaves placement to a later CalculateRebarsPosition call.
 */
namespace elmeVio.Models.WorkRebarsPosition
{
    using System;
    using System.Linq;
    using System.Windows;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using elmeVio.Models.ReinforcementAdvancedData;
    using Reinforcement.Common.Utils;

    /// <summary>
    /// Прямоугольное расположение рабочих стержней
    /// </summary>
    public class RectangularRebarsPosition : BaseWorkRebarsPosition
    {
        /// <summary>
        /// These hold the longer and shorter profile sides in whole millimetres. X always uses the
        /// longer side, whichever of the two profile lengths it came from.
        /// </summary>
        private double _biggerLength;
        private double _smallerLength;

        /// <summary>
        /// Used only by Clone, so a copy skips Initialize and takes its state from the source.
        /// </summary>
        private RectangularRebarsPosition()
        {
        }

        /// <summary>
        /// Инициализация нового экземпляра класса RectangularRebarsPosition
        /// </summary>
        /// <param name="columnReinforcementData">Данные для армирования колонны</param>
        public RectangularRebarsPosition(ColumnReinforcementData columnReinforcementData)
            : base(columnReinforcementData)
        {
            CanEditSpaces = true;

            // A count of two per side means only the corner rods.
            WidthMinCount = 2;
            HeightMinCount = 2;

            WidthRebarsInterval = 1;
            HeightRebarsInterval = 1;

            WidthRebarsHeader = Language.GetItem("h31");
            IsVisibleHeightRebars = true;
            HeightRebarsHeader = Language.GetItem("h32");

            // Initialize is sealed, so this call from the constructor runs exactly this
            // implementation.
            Initialize();
        }

        public sealed override void Initialize()
        {
            try
            {
                var cReinforcementData = ColumnReinforcementData;
                var firstLength = cReinforcementData.ColumnGeometry.RectangularProfileFirstLength;
                var secondLength = cReinforcementData.ColumnGeometry.RectangularProfileSecondLength;
                // With an invalid profile the two calculations below still run, but both return
                // early. CalculateRebarsPosition has already cleared its collections by then, so
                // no rods remain.
                if (!double.IsNaN(firstLength) && !double.IsNaN(secondLength))
                {
                    _biggerLength = Math.Round(MathUtils.GetBigger(firstLength, secondLength).FtToMm());
                    _smallerLength = Math.Round(MathUtils.GetSmaller(firstLength, secondLength).FtToMm());

                    IsValid = true;
                }
                else
                {
                    IsValid = false;
                }

                CalculateSpacesOnInit();
                CalculateRebarsPosition();

                // Gaps can be edited only when there are more than the four corner rods, that is,
                // when at least one intermediate rod exists.
                IsEnableEditSpaces = RebarsData.Count > 4;
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        public override void CalculateRebarsPosition()
        {
            try
            {
                RebarsData.Clear();
                TextBetweenRods.Clear();
                RebarNumberText.Clear();

                var cReinforcementData = ColumnReinforcementData;
                var rebarDiameter = cReinforcementData.WorkingRebarBarType.ModelDiameterMm;
                // This is the distance from the section edge to a rod centre: the cover plus half
                // a diameter. With cover 25 and diameter 20 it is 35.
                var minCover = cReinforcementData.WorkingRebarCover + (rebarDiameter / 2d);
                // Number labels sit 1.8 diameters inward from their rod's centre.
                var numberMargin = rebarDiameter * 1.8d;

                // This check comes after the clearing, so an invalid layout leaves all three
                // collections empty.
                if (!IsValid)
                    return;

                // These are the centre coordinates of the corner rods. For a 600 × 400 section
                // with minCover 35: maxLength = 300 − 35 = 265 and maxHeight = 200 − 35 = 165.
                var maxLength = _biggerLength / 2d - minCover;
                var maxHeight = _smallerLength / 2d - minCover;

                // стержни
                var point = new Point(-maxLength, maxHeight);
                var hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.TopLeft, rebarDiameter, point, 1);
                RebarsData.Add(hr);
                RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(hr.Number.DisplayNumber, new Point(-maxLength + numberMargin, maxHeight), 0));

                point = new Point(maxLength, maxHeight);
                hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.TopRight, rebarDiameter, point, 1);
                RebarsData.Add(hr);
                RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(hr.Number.DisplayNumber, new Point(maxLength - numberMargin, maxHeight), 0));

                point = new Point(-maxLength, -maxHeight);
                hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.BottomLeft, rebarDiameter, point, 1);
                RebarsData.Add(hr);
                RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(hr.Number.DisplayNumber, new Point(-maxLength + numberMargin, -maxHeight), 0));

                point = new Point(maxLength, -maxHeight);
                hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.BottomRight, rebarDiameter, point, 1);
                RebarsData.Add(hr);
                RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(hr.Number.DisplayNumber, new Point(maxLength - numberMargin, -maxHeight), 0));

                // Расстояние между стержнями
                var xPoint = -maxLength;

                // N gaps give N − 1 intermediate rods, so with one gap or none only the corners
                // are placed.
                if (WidthSpaces.Count > 1)
                {
                    for (var i = 0; i < WidthSpaces.Count - 1; i++)
                    {
                        var space = WidthSpaces[i].Space;
                        // Each gap is the clear distance between rod faces, so one step from
                        // centre to centre is space + diameter. Starting at −265 with gap 245 and
                        // diameter 20, the first rod lands at 0.
                        xPoint += space + rebarDiameter;
                        point = new Point(xPoint, maxHeight);
                        hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(
                            Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.Top, rebarDiameter, point, i + 1);
                        RebarsData.Add(hr);
                        TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            space,
                            new Point(xPoint - (space / 2d), maxHeight),
                            0));
                        RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            hr.Number.DisplayNumber,
                            new Point(xPoint + numberMargin, maxHeight),
                            0));

                        // Each top rod gets a bottom twin at the same X, so the Top and Bottom
                        // counts stay equal.
                        point = new Point(xPoint, -maxHeight);
                        hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(
                            Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.Bottom, rebarDiameter, point, i + 1);
                        RebarsData.Add(hr);
                        TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            space,
                            new Point(xPoint - (space / 2d), -maxHeight),
                            0));
                        RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            hr.Number.DisplayNumber,
                            new Point(xPoint + numberMargin, -maxHeight),
                            0));
                    }

                    // Последние два - расстояние до противоположного
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        WidthSpaces.Last().Space,
                        new Point(xPoint + (WidthSpaces.Last().Space / 2d), maxHeight),
                        0));

                    // The last gap has no rod after it; it ends at the opposite corner. It is only
                    // labelled, once at the top and once at the bottom.
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        WidthSpaces.Last().Space,
                        new Point(xPoint + (WidthSpaces.Last().Space / 2d), -maxHeight),
                        0));
                }
                else
                {
                    // Without intermediate rods, a single clear gap between the corner rods is
                    // labelled: 2 × 265 − 20 = 510.
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        (maxLength * 2d) - rebarDiameter,
                        new Point(0, maxHeight),
                        0));
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        (maxLength * 2d) - rebarDiameter,
                        new Point(0, -maxHeight),
                        0));
                }

                // Side rods are stacked from the bottom corner upward, using the same space +
                // diameter step as along the width.
                var yPoint = -maxHeight;
                if (HeightSpaces.Count > 1)
                {
                    for (var i = 0; i < HeightSpaces.Count - 1; i++)
                    {
                        var space = HeightSpaces[i].Space;
                        yPoint += space + rebarDiameter;
                        point = new Point(-maxLength, yPoint);
                        hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(
                            Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.Left, rebarDiameter, point, i + 1);
                        RebarsData.Add(hr);
                        // Labels along the vertical sides are rotated by −90.
                        TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            space,
                            new Point(-maxLength, yPoint - (space / 2d)),
                            -90));
                        RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            hr.Number.DisplayNumber,
                            new Point(-maxLength + numberMargin, yPoint),
                            0));

                        point = new Point(maxLength, yPoint);
                        hr = new Reinforcement.Common.Models.WorkRebarsPosition.WorkRebarData(
                            Reinforcement.Common.Models.WorkRebarsPosition.RelativeWorkRebarPosition.Right, rebarDiameter, point, i + 1);
                        RebarsData.Add(hr);
                        TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            space,
                            new Point(maxLength, yPoint - (space / 2d)),
                            -90));
                        RebarNumberText.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                            hr.Number.DisplayNumber,
                            new Point(maxLength - numberMargin, yPoint),
                            0));
                    }

                    // Последние два - расстояние до противоположного
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        HeightSpaces.Last().Space,
                        new Point(-maxLength, yPoint + (HeightSpaces.Last().Space / 2d)),
                        -90));

                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        HeightSpaces.Last().Space,
                        new Point(maxLength, yPoint + (HeightSpaces.Last().Space / 2d)),
                        -90));
                }
                else
                {
                    // This is the clear height between corner rods. For the example section it is
                    // 2 × 165 − 20 = 310.
                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        (maxHeight * 2d) - rebarDiameter,
                        new Point(maxLength, 0),
                        -90));

                    TextBetweenRods.Add(new Reinforcement.Common.Models.WorkRebarsPosition.DrawGeometryText(
                        (maxHeight * 2d) - rebarDiameter,
                        new Point(-maxLength, 0),
                        -90));
                }

                // This runs only after every rod exists, so the transverse shapes see the complete
                // rebuilt list.
                UpdateRebarDataInTransverseShapes();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        public override void CalculateSpacesByCount()
        {
            var cReinforcementData = ColumnReinforcementData;
            var rebarDiameter = cReinforcementData.WorkingRebarBarType.ModelDiameterMm;
            var minCover = cReinforcementData.WorkingRebarCover + (rebarDiameter / 2d);

            if (!IsValid)
                return;

            // The lists are cleared even when a count is two or less, which removes all
            // intermediate rods on that side.
            WidthSpaces.Clear();
            HeightSpaces.Clear();

            // Here the values are the full spans between corner rod centres, not half-spans. For
            // 600 × 400 with minCover 35, they are 530 and 330.
            var maxLength = _biggerLength - (minCover * 2d);
            var maxHeight = _smallerLength - (minCover * 2d);

            if (WidthRebarsCount > 2)
            {
                var countWithoutMinimal = WidthRebarsCount - 2;
                var intervalCount = countWithoutMinimal + 1;
                // For WidthRebarsCount 4, diameter 20 and span 530: intervalCount is 3 and
                // baseSpace = round(530 / 3 − 20) = 157.
                var baseSpace = (int)Math.Round((maxLength / intervalCount) - rebarDiameter);
                var lastValue = maxLength - (intervalCount * rebarDiameter);

                Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods previous = null;
                for (var i = 0; i < intervalCount; i++)
                {
                    if (i == intervalCount - 1)
                    {
                        // The last gap absorbs the rounding so that the gaps plus one diameter per
                        // interval fill the span. With lastValue = 530 − 60 = 470, the last gap is
                        // 470 − 2 × 157 = 156.
                        baseSpace = (int)Math.Round(lastValue - ((intervalCount - 1) * baseSpace));
                    }

                    // Each space is given the one created before it; the first gets null.
                    var space = new Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods(
                        previous, baseSpace, rebarDiameter);
                    WidthSpaces.Add(space);
                    previous = space;
                }
            }

            if (HeightRebarsCount > 2)
            {
                var countWithoutMinimal = HeightRebarsCount - 2;
                var intervalCount = countWithoutMinimal + 1;
                var baseSpace = (int)Math.Round((maxHeight / intervalCount) - rebarDiameter);
                var lastValue = maxHeight - (intervalCount * rebarDiameter);

                Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods previous = null;
                for (var i = 0; i < intervalCount; i++)
                {
                    if (i == intervalCount - 1)
                    {
                        baseSpace = (int)Math.Round(lastValue - ((intervalCount - 1) * baseSpace));
                    }

                    var space = new Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods(
                        previous, baseSpace, rebarDiameter);
                    HeightSpaces.Add(space);
                    previous = space;
                }
            }
        }

        public override object Clone()
        {
            var newObj = new RectangularRebarsPosition();

            newObj.CopyCollectionValuesFrom(this);
            newObj.CopyValuePropertiesFrom(this);
            // The two private length fields are copied by hand after the shared collections and
            // value properties.
            newObj._biggerLength = _biggerLength;
            newObj._smallerLength = _smallerLength;

            return newObj;
        }

        /// <summary>
        /// Builds the initial gaps from the section size. It also sets the maximum rod count per
        /// side and, for sides longer than 400, the rod count.
        /// </summary>
        private void CalculateSpacesOnInit()
        {
            var cReinforcementData = ColumnReinforcementData;
            var rebarDiameter = cReinforcementData.WorkingRebarBarType.ModelDiameterMm;
            var minCover = cReinforcementData.WorkingRebarCover + (rebarDiameter / 2d);

            if (!IsValid)
                return;

            WidthSpaces.Clear();
            HeightSpaces.Clear();

            var maxLength = _biggerLength - (minCover * 2d);
            var maxHeight = _smallerLength - (minCover * 2d);

            // For a span of 530 with diameter 20: (530 − 20) / (25 + 10) = 14.57, truncated to 14.
            WidthMaxCount = (int)((maxLength - rebarDiameter) / (25d + (rebarDiameter / 2d)));

            // Spans of 400 or less get no intermediate rods here, and the lists stay empty.
            if (maxLength > 400d)
            {
                // For a span of 530: intervalCount = 1, so WidthRebarsCount is 3, and the 2 gaps
                // are each round(530 / 2 − 20) = 245.
                var intervalCount = (int)(maxLength / 400d);
                WidthRebarsCount = 2 + intervalCount;
                var baseSpace = (int)Math.Round((maxLength / (intervalCount + 1)) - rebarDiameter);

                Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods previous = null;
                // Every gap gets the same rounded baseSpace; no gap is adjusted to absorb the
                // rounding.
                for (var i = 0; i < intervalCount + 1; i++)
                {
                    var space = new Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods(previous, baseSpace, rebarDiameter);
                    WidthSpaces.Add(space);
                    previous = space;
                }
            }

            // For a span of 330: (330 − 20) / 35 = 8.86, truncated to 8. Because 330 does not
            // exceed 400, no height gaps are created.
            HeightMaxCount = (int)((maxHeight - rebarDiameter) / (25d + (rebarDiameter / 2d)));

            if (maxHeight > 400d)
            {
                var intervalCount = (int)(maxHeight / 400d);
                HeightRebarsCount = 2 + intervalCount;
                var baseSpace = (int)Math.Round((maxHeight / (intervalCount + 1)) - rebarDiameter);

                Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods previous = null;
                for (var i = 0; i < intervalCount + 1; i++)
                {
                    var space = new Reinforcement.Common.Models.WorkRebarsPosition.SpaceBetweenRods(previous, baseSpace, rebarDiameter);
                    HeightSpaces.Add(space);
                    previous = space;
                }
            }
        }
    }
}
