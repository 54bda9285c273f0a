using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Detail data for intersections
    /// </summary>
    public class IntersectionsDetailData
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public IntersectionsDetailData(BaseIntersection intersection, RebarBarType firstRebarBarType, RebarBarType secondRebarBarType, double firstDetailVerticalDisplacement, double secondDetailVerticalDisplacement)
        {
            // The displacements and bar types are fixed at construction, while LayoutDirection and
            // Points are set later, so they are null until assigned.
            FirstRebarBarType = firstRebarBarType;
            SecondRebarBarType = secondRebarBarType;
            FirstDetailVerticalDisplacement = firstDetailVerticalDisplacement;
            SecondDetailVerticalDisplacement = secondDetailVerticalDisplacement;
            Intersection = intersection;
            // The lists start empty and are filled by the caller, one list for each of the two
            // details of the joint.
            DataForFirstDetail = new List<RebarCreationData>();
            DataForSecondDetail = new List<RebarCreationData>();
        }

        /// <summary>
        /// Linear intersection
        /// </summary>
        public BaseIntersection Intersection { get; }

        /// <summary>
        /// Rebar creation data for first detail
        /// </summary>
        public List<RebarCreationData> DataForFirstDetail { get; }
        
        /// <summary>
        /// Rebar creation data for second detail
        /// </summary>
        public List<RebarCreationData> DataForSecondDetail { get; }

        /// <summary>
        /// Первый семейство стержня для изготовления узлового каркаса
        /// </summary>
        public RebarBarType FirstRebarBarType { get; }

        /// <summary>
        /// Второй семейство стержня для изготовления узлового каркаса
        /// </summary>
        public RebarBarType SecondRebarBarType { get; }

        /// <summary>
        /// Смещение первой детали в нижнюю сторону
        /// </summary>
        public double FirstDetailVerticalDisplacement { get; }

        /// <summary>
        /// Смещение второй детали в нижнюю сторону
        /// </summary>
        public double SecondDetailVerticalDisplacement { get; }

        /// <summary>
        /// Direction of layout for all rebars
        /// </summary>
        public XYZ LayoutDirection { get; set; }

        /// <summary>
        /// Base points for first rebar plane
        /// </summary>
        public List<XYZ> Points { get; set; }
    }
}
