/*
 * Places working bars evenly on a circle inside a round column and builds the spaces, bar data and
 * label texts the drawing uses. Initialize reads the profile radius, sets IsValid, lets
 * CalculateSpacesOnInit choose a starting count and maximum, then calls CalculateRebarsPosition to
 * turn the spaces into points. CalculateSpacesByCount rebuilds the spaces from the current
 * WidthRebarsCount when the count changes. Every calculation reads _columnRadiusInMm and IsValid,
 * so Initialize must run first. Only the width line is used; the height line stays hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using elmeVio.Models.ReinforcementAdvancedData;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;
using RenbeRia.Utils;

namespace elmeVio.Models.WorkRebarsPosition
{
    /// <summary>
    /// Данные о расположении арматурных стержней - для круглой колоны
    /// </summary>
    public class CircleRebarsPosition : BaseWorkRebarsPosition
    {
        /// <summary>
        /// Column radius in whole millimetres, set in Initialize; the base copy methods do not
        /// carry it, so Clone copies it by hand.
        /// </summary>
        private double _columnRadiusInMm;

        /// <summary>
        /// Used by Clone, which fills the new object through the copy methods instead of running
        /// Initialize.
        /// </summary>
        private CircleRebarsPosition()
        {
        }

        /// <inheritdoc />
        /// <param name="columnReinforcementData"></param>
        public CircleRebarsPosition(ColumnReinforcementData columnReinforcementData)
            : base(columnReinforcementData)
        {
            // On a circle the spaces are not edited one by one; the count can go down to 3 in
            // steps of 1.
            CanEditSpaces = false;
            WidthMinCount = 3;
            WidthRebarsInterval = 1;
            WidthRebarsHeader = Language.GetItem("h45");
            IsVisibleHeightRebars = false;
            Initialize();
        }

        #region BaseWorkRebarsData

        /// <summary>
        /// Инициализация - вычисление данных о позиции рабочей арматуры
        /// </summary>
        public sealed override void Initialize()
        {
            try
            {
                var cgd = ColumnReinforcementData;
                var dCol = cgd.ColumnGeometry.CircleProfileRadius;
                // A NaN radius marks the data invalid, and every calculation then returns early.
                if (!double.IsNaN(dCol))
                {
                    // Feet are converted to millimetres and rounded, e.g. 0.82 ft gives about
                    // 249.9 mm, stored as 250.
                    _columnRadiusInMm = Math.Round(dCol.FtToMm());
                    IsValid = true;
                }
                else
                {
                    IsValid = false;
                }

                CalculateSpacesOnInit();

                CalculateRebarsPosition();
                IsEnableEditSpaces = RebarsData.Count > 4;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Вычислить положения арматурных стержней и создать данные о них
        /// </summary>
        public override void CalculateRebarsPosition()
        {
            try
            {
                // Clearing comes before the validity check, so an invalid column ends with no bars
                // and no texts.
                RebarsData.Clear();
                TextBetweenRods.Clear();
                RebarNumberText.Clear();

                var cgd = ColumnReinforcementData;
                var dbar = cgd.WorkingRebarBarType.ModelDiameterMm;
                // Distance from the column face to the bar axis, e.g. cover 30 and a 20 mm bar
                // give 40.
                var coverWithD = cgd.WorkingRebarCover + (dbar / 2);

                var textOffset = dbar * 1.8;

                if (!IsValid)
                    return;

                // Radius of the circle through the bar centres, e.g. 250 - 40 = 210.
                var rad = _columnRadiusInMm - coverWithD;

                // The top bar is created first with number 1, so Top starts at 1; every other
                // group starts at 0 and is incremented before use, so its first bar gets 1.
                var rebarCounter = new Dictionary<RelativeWorkRebarPosition, int>
                {
                    { RelativeWorkRebarPosition.TopLeft, 0 },
                    { RelativeWorkRebarPosition.TopRight, 0 },
                    { RelativeWorkRebarPosition.BottomLeft, 0 },
                    { RelativeWorkRebarPosition.BottomRight, 0 },
                    { RelativeWorkRebarPosition.Top, 1 },
                    { RelativeWorkRebarPosition.Bottom, 0 },
                    { RelativeWorkRebarPosition.Left, 0 },
                    { RelativeWorkRebarPosition.Right, 0 }
                };

                // The label of the top bar is moved down toward the centre by textOffset.
                var topPoint = new Point(0, rad);
                var rebarData = new WorkRebarData(
                    RelativeWorkRebarPosition.Top,
                    dbar,
                    topPoint,
                    rebarCounter[RelativeWorkRebarPosition.Top]);
                RebarsData.Add(rebarData);
                RebarNumberText.Add(
                    new DrawGeometryText(
                        rebarData.Number.DisplayNumber,
                        new Point(0, rad - textOffset),
                        0));

                // Angles are in degrees; -270 points to the top bar, and each step adds arcSpace.
                // The loop runs count - 1 times because the top bar already exists. arcText starts
                // half a step past the top bar, at the first gap.
                var arcSpace = 360d / WidthSpaces.Count;
                var ang = -270d;
                var arcText = (arcSpace / 2) - 270d;

                // All gap labels show the first space, since CalculateSpacesByCount and
                // CalculateSpacesOnInit give every space the same value; an empty WidthSpaces
                // makes First throw, which the catch below reports.
                var space = WidthSpaces.First().Space;
                for (var i = 0; i < WidthSpaces.Count - 1; i++)
                {
                    ang += arcSpace;

                    var x = rad * Math.Cos(ang.DegreeToRadian());
                    var y = rad * Math.Sin(ang.DegreeToRadian());
                    topPoint = new Point(x, y);

                    RelativeWorkRebarPosition position;
                    Point numberPosition;
                    // The quadrant sets the position group; the label is shifted toward the centre
                    // on both axes by MathUtils.GetCatheter(textOffset). Points with x or y
                    // exactly zero fall into the left or bottom branch and are sorted out by the
                    // axis checks below.
                    if (x > 0)
                    {
                        if (y > 0)
                        {
                            position = RelativeWorkRebarPosition.TopRight;
                            numberPosition = new Point(
                                x - MathUtils.GetCatheter(textOffset),
                                y - MathUtils.GetCatheter(textOffset));
                        }
                        else
                        {
                            position = RelativeWorkRebarPosition.BottomRight;
                            numberPosition = new Point(
                                x - MathUtils.GetCatheter(textOffset),
                                y + MathUtils.GetCatheter(textOffset));
                        }
                    }
                    else
                    {
                        if (y > 0)
                        {
                            position = RelativeWorkRebarPosition.TopLeft;
                            numberPosition = new Point(
                                x + MathUtils.GetCatheter(textOffset),
                                y - MathUtils.GetCatheter(textOffset));
                        }
                        else
                        {
                            position = RelativeWorkRebarPosition.BottomLeft;
                            numberPosition = new Point(
                                x + MathUtils.GetCatheter(textOffset),
                                y + MathUtils.GetCatheter(textOffset));
                        }
                    }

                    // Bars on an axis, within a small tolerance, become Left, Right or Bottom with
                    // the label moved straight inward. For 8 bars the steps 135, 180, 225, 270,
                    // 315, 0 and 45 degrees give TopLeft, Left, BottomLeft, Bottom, BottomRight,
                    // Right and TopRight, each numbered 1.
                    if (Math.Abs(x - -rad) < 0.001 && Math.Abs(y) <= 0.001)
                    {
                        position = RelativeWorkRebarPosition.Left;
                        numberPosition = new Point(x + textOffset, y);
                    }
                    else if (Math.Abs(x - rad) < 0.001 && Math.Abs(y) <= 0.001)
                    {
                        position = RelativeWorkRebarPosition.Right;
                        numberPosition = new Point(x - textOffset, y);
                    }
                    else if (Math.Abs(y - -rad) < 0.001 && Math.Abs(x) <= 0.01)
                    {
                        position = RelativeWorkRebarPosition.Bottom;
                        numberPosition = new Point(x, y + textOffset);
                    }

                    // Numbers count within each position group, not over the whole circle.
                    rebarCounter[position] += 1;
                    rebarData = new WorkRebarData(position, dbar, topPoint, rebarCounter[position]);
                    RebarsData.Add(rebarData);

                    RebarNumberText.Add(
                        new DrawGeometryText(
                            rebarData.Number.DisplayNumber,
                            numberPosition,
                            0));

                    // The gap label sits at the mid angle with x negated, rotated by -(90 -
                    // arcText) with arcText cut to an integer.
                    var xInt = rad * Math.Cos(arcText.DegreeToRadian());
                    var yInt = rad * Math.Sin(arcText.DegreeToRadian());
                    TextBetweenRods.Add(
                        new DrawGeometryText(space, new Point(-xInt, yInt), -(90 - (int)arcText)));

                    arcText += arcSpace;
                }

                // After the loop arcText points to the gap between the last bar and the top bar,
                // so this label makes the gap count equal the bar count.
                var xt1 = rad * Math.Cos(arcText.DegreeToRadian());
                var yt1 = rad * Math.Sin(arcText.DegreeToRadian());
                TextBetweenRods.Add(new DrawGeometryText(space, new Point(-xt1, yt1), -(90 - (int)arcText)));

                // Transverse shapes take the RebarsData numbers again, so the bars they cover
                // still match after the rebuild.
                UpdateRebarDataInTransverseShapes();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Вычислить расстояния между стержнями в зависимости от кол-ва стержней
        /// </summary>
        public override void CalculateSpacesByCount()
        {
            var cgd = ColumnReinforcementData;
            var dbar = cgd.WorkingRebarBarType.ModelDiameterMm;
            var coverWithD = cgd.WorkingRebarCover + (dbar / 2);

            // Returning while invalid leaves the old spaces in place.
            if (!IsValid)
                return;

            WidthSpaces.Clear();

            // The radius is the column radius minus the cover and one full bar diameter, e.g. 250
            // - 30 - 20 = 200.
            var legenght = MathUtils.GetCircleLength(_columnRadiusInMm - coverWithD - (dbar / 2));
            var rebarCount = WidthRebarsCount;
            // Clear gap per bar: length over count minus one diameter, rounded.
            var space = (int)Math.Round((legenght / rebarCount) - dbar);

            // Each space is built with a link to the one before it.
            SpaceBetweenRods last = null;
            for (var i = 0; i < rebarCount; i++)
            {
                var spaceData = new SpaceBetweenRods(last, space, dbar);
                WidthSpaces.Add(spaceData);
                last = spaceData;
            }
        }

        /// <summary>
        /// Создать клона для отката изменений
        /// </summary>
        public override object Clone()
        {
            var clone = new CircleRebarsPosition();
            clone.CopyCollectionValuesFrom(this);
            clone.CopyValuePropertiesFrom(this);
            clone._columnRadiusInMm = _columnRadiusInMm;
            return clone;
        }
        #endregion

        #region Private

        private void CalculateSpacesOnInit()
        {
            var cgd = ColumnReinforcementData;
            var dbar = cgd.WorkingRebarBarType.ModelDiameterMm;
            var coverWithD = cgd.WorkingRebarCover + (dbar / 2);

            if (!IsValid)
                return;

            WidthSpaces.Clear();

            var legenght = MathUtils.GetCircleLength(_columnRadiusInMm - coverWithD - (dbar / 2));

            // The maximum count is the length less one diameter over 25 plus half a diameter, cut
            // to an integer; a 20 mm bar gives a divisor of 35.
            WidthMaxCount = (int)((legenght - dbar) / (25 + (dbar / 2)));
            var rebarCount = 4;
            // The count is set to 4 before the loop and updated again after the 400 mm rule, so
            // WidthRebarsCount matches the spaces.
            WidthRebarsCount = rebarCount;
            var space = legenght / rebarCount;
            // Bars are added until length over count is at most 400, e.g. a length of 2000 gives
            // 500 at 4 bars and stops at 5 with 400.
            while (space > 400)
            {
                rebarCount++;
                space = legenght / rebarCount;
            }
            WidthRebarsCount = rebarCount;
            var j = rebarCount;
            // With that count the clear gap is 2000 / 5 - 20 = 380.
            var l = (int)Math.Round((legenght / j) - dbar);

            SpaceBetweenRods last = null;
            for (var i = 0; i < j; i++)
            {
                var data = new SpaceBetweenRods(last, l, dbar);
                WidthSpaces.Add(data);
                last = data;
            }
        }
        #endregion
    }
}
