/*
 * Wraps a floor as a plate and, during construction, sorts the walls selected in the main view
 * model into walls standing mid-plate and walls at the plate's edge. Reinforcement data is created
 * from the defaults only when at least one wall joins the plate. The combined wall list is built
 * once, on first read, from the two classified lists. The solid tests below use the solid
 * inherited from the base floor.
 */
namespace jalviTec.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ReinforcementAdvancedData;
    using ViewModels;

    /// <summary>
    /// Расширения для плиты
    /// </summary>
    public class AdvancedPlate : AdvancedFloor
    {
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// The cache is filled on first read of JointAdvancedWalls; walls added to either list
        /// after that read do not appear in it.
        /// </summary>
        private List<AdvancedWall> _jointAdvancedWalls;
        private bool _selected = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPlate"/> class.
        /// </summary>
        /// <param name="floor">Plate</param>
        /// <param name="mainViewModel">MainViewModel</param>
        /// <param name="defaultReinforcementData">Default reinforcement data</param>
        /// <param name="revitLinkInstance">Link instance</param>
        public AdvancedPlate(
            Floor floor,
            MainViewModel mainViewModel,
            PlateJointsReinforcementData defaultReinforcementData,
            RevitLinkInstance revitLinkInstance = null)
            : base(floor, revitLinkInstance)
        {
            _mainViewModel = mainViewModel;
            // Both lists must exist before FindJointWalls fills them, and the combined list is
            // read only after filling, so the cache holds the full set.
            MiddleJointAdvancedWalls = new List<AdvancedWall>();
            OuterJointAdvancedWalls = new List<AdvancedWall>();
            FindJointWalls();
            // ReinforcementData stays null when no wall joins the plate.
            if (JointAdvancedWalls.Any())
            {
                ReinforcementData = new PlateJointsReinforcementData();
                ReinforcementData.SetFrom(defaultReinforcementData, this);
            }
        }

        /// <summary>
        /// Выбрана для армирования
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // Setting the same value raises no change notification.
                if (Equals(value, _selected))
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Все стены, примыкающие к плите
        /// </summary>
        public List<AdvancedWall> JointAdvancedWalls => _jointAdvancedWalls ??= new List<AdvancedWall>(MiddleJointAdvancedWalls.Count + OuterJointAdvancedWalls.Count)
            .Concat(MiddleJointAdvancedWalls)
            .Concat(OuterJointAdvancedWalls)
            .ToList();

        /// <summary>
        /// Стены, стоящие в середине плит
        /// </summary>
        public List<AdvancedWall> MiddleJointAdvancedWalls { get; }

        /// <summary>
        /// Стены на торце плит
        /// </summary>
        public List<AdvancedWall> OuterJointAdvancedWalls { get; }

        /// <summary>
        /// Данные армирования
        /// </summary>
        public PlateJointsReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Проверяет принадлежит ли точка плите
        /// </summary>
        /// <param name="point">Точка для проверки</param>
        /// <returns>True - точка в пределах плиты</returns>
        public bool IsPointBelong(XYZ point)
        {
            try
            {
                // A vertical line reaching 1000 units above and below the point is cast; any
                // segment inside the solid counts, so the point only needs to lie over or under
                // the plate in plan. Any exception gives false.
                var line = Line.CreateBound(point + (XYZ.BasisZ * 1000), point - (XYZ.BasisZ * 1000));
                return Solid.IntersectWithCurve(
                        line,
                        new SolidCurveIntersectionOptions()
                        {
                            ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                        })
                    .SegmentCount > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Нахождение стен, примыкающих к плите
        /// </summary>
        private void FindJointWalls()
        {
            foreach (var advancedWall in _mainViewModel.SelectedAdvancedWalls)
            {
                var wallDirection = advancedWall.Wall.Orientation;
                foreach (var sideLine in advancedWall.Geometry.BottomHelpLines)
                {
                    // The part of the wall's bottom help line that lies inside the plate solid; a
                    // help line that misses the plate is skipped.
                    var insideLine = RenbeRia.Utils.GeometryUtils.GetInsideLine(Solid, sideLine);
                    if (insideLine == null)
                        continue;

                    var start = insideLine.GetEndPoint(0);
                    var end = insideLine.GetEndPoint(1);
                    var heightPoint = start.Z > end.Z ? start : end;
                    // The wall joins this plate only when the upper end of that inside part
                    // coincides, within 0.01, with the help line's start point.
                    if (Math.Abs(heightPoint.DistanceTo(sideLine.GetEndPoint(0))) < 0.01)
                    {
                        var center = (start + end) / 2;
                        // A ray of 1000 units is cast from the inside part's midpoint along the
                        // wall orientation; if the plate ends within one wall width on that side,
                        // the wall is at the edge.
                        var centerLine = GetIntersectedResultInsideLine(Line.CreateBound(center, center + (wallDirection * 1000)));
                        if (centerLine == null)
                            continue;
                        if (centerLine.Length <= advancedWall.Wall.Width)
                        {
                            OuterJointAdvancedWalls.Add(advancedWall);
                        }
                        else
                        {
                            var centerLine2 = GetIntersectedResultInsideLine(Line.CreateBound(center, center - (wallDirection * 1000)));
                            if (centerLine2 == null)
                                continue;
                            // Otherwise the opposite ray decides, within two wall widths. For
                            // example, with width 0.66, a back length of 1.0 means edge and 5
                            // means middle.
                            if (centerLine2.Length <= advancedWall.Wall.Width * 2)
                                OuterJointAdvancedWalls.Add(advancedWall);
                            else
                                MiddleJointAdvancedWalls.Add(advancedWall);
                        }

                        // The first matching help line classifies the wall, so each wall is added
                        // at most once per plate.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Получение отрезка линии, лежащего внутри плиты
        /// </summary>
        /// <param name="sideLine">Line</param>
        /// <returns>Line or null</returns>
        private Line GetIntersectedResultInsideLine(Line sideLine)
        {
            try
            {
                // Only the first inside segment is returned, cast to Line; null comes back when
                // there is no segment or the call throws.
                var intersectionResult = Solid.IntersectWithCurve(
                    sideLine,
                    new SolidCurveIntersectionOptions()
                    {
                        ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                    });
                if (intersectionResult != null
                    && intersectionResult.SegmentCount > 0)
                    return (Line)intersectionResult.GetCurveSegment(0);
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
