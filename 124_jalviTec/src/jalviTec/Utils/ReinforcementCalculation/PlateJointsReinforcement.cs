/*
 * Holds data for plate-joint reinforcement. PlateJointsRebarsData carries rebar creation batches
 * for two details, plus replaceable lists for the end vertical additional bars of each. WallPart
 * records a wall segment's vertical rebar start and end points, the intersection near each end,
 * and a shift in feet for each end.
 */
namespace jalviTec.Utils.ReinforcementCalculation
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using Models;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.Intersections;

    public class PlateJointsRebarsData
    {
        /// <summary>
        /// Both detail lists are kept by reference as passed, so a caller's later edits show
        /// through. The two additional lists start empty and can be replaced through their setters.
        /// </summary>
        public PlateJointsRebarsData(
            List<RebarCreationData> firstDetailRebarData,
            List<RebarCreationData> secondDetailRebarData)
        {
            FirstDetailRebarData = firstDetailRebarData;
            SecondDetailRebarData = secondDetailRebarData;
            EndVerticalAdditionalFirstDetailRebarData = new List<RebarCreationData>();
            EndVerticalAdditionalSecondDetailRebarData = new List<RebarCreationData>();
        }

        public List<RebarCreationData> FirstDetailRebarData { get; }

        public List<RebarCreationData> SecondDetailRebarData { get; }

        public List<RebarCreationData> EndVerticalAdditionalFirstDetailRebarData { get; set; }

        public List<RebarCreationData> EndVerticalAdditionalSecondDetailRebarData { get; set; }
    }

    internal class WallPart
    {
        /// <summary>
        /// Every property is get-only and set once here, so a changed span or shift needs a new
        /// instance.
        /// </summary>
        public WallPart(
            XYZ verticalRebarsStartPoint,
            XYZ verticalRebarsEndPoint,
            BaseIntersection intersectionNearStartPoint,
            BaseIntersection intersectionNearEndPoint,
            double startPointShiftInFt,
            double endPointShiftInFt)
        {
            VerticalRebarsStartPoint = verticalRebarsStartPoint;
            VerticalRebarsEndPoint = verticalRebarsEndPoint;
            IntersectionNearStartPoint = intersectionNearStartPoint;
            IntersectionNearEndPoint = intersectionNearEndPoint;
            StartPointShiftInFt = startPointShiftInFt;
            EndPointShiftInFt = endPointShiftInFt;
        }

        public XYZ VerticalRebarsStartPoint { get; }

        public XYZ VerticalRebarsEndPoint { get; }

        public BaseIntersection IntersectionNearStartPoint { get; }

        public BaseIntersection IntersectionNearEndPoint { get; }

        public double StartPointShiftInFt { get; }

        public double EndPointShiftInFt { get; }
    }
}
