/*
 * Abstract base for a straight structural element described by a centre line, a width and an up
 * direction. From these it derives a vertical plane through the axis and two lines offset to the
 * element's faces. The plane and the union of the element's own solid with the solids supplied by
 * a derived class are computed on first use and kept in protected fields. Both stay cached until a
 * derived class sets those fields back to null.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Models.Intersections;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Базовый класс для линейно расположенных конструкций
    /// </summary>
    public abstract class BaseLinearAdvancedElement : ObservableObject,  IAdvancedElement
    {
        /// <summary>
        /// Created empty and never replaced, since it has only a getter; callers add and remove
        /// intersections in place.
        /// </summary>
        public List<BaseIntersection> CrossIntersectionsWithThisWall { get; } = new();

        protected Solid _unionSolid;
        protected Plane _locationPlane;

        /// <summary>
        /// Линия по центру
        /// </summary>
        public abstract Line LocationLine { get; }

        /// <summary>
        /// Плоскость осевой линии
        /// </summary>
        public Plane LocationPlane
        {
            get
            {
                if (_locationPlane != null)
                    return _locationPlane;
                // The normal is the axis direction crossed with the up direction. For an axis
                // along (1,0,0) with up (0,0,1) this gives (0,-1,0), so the plane is vertical and
                // contains the centre line.
                _locationPlane = Plane.CreateByNormalAndOrigin(LocationLine.Direction.CrossProduct(UpDirection), LocationLine.Origin);

                return _locationPlane;
            }
        }
        
        /// <summary>
        /// Ширина конструкции
        /// </summary>
        public abstract double Width { get; }
        
        /// <inheritdoc />
        public abstract ElementId Id { get; }
        
        /// <inheritdoc />
        public abstract Element Element { get; }
        
        public abstract Solid Solid { get; }

        public abstract XYZ UpDirection { get; }

        public BaseIntersection AdvancedEnd0Intersection { get; protected set; }

        public BaseIntersection AdvancedEnd1Intersection { get; protected set; }

        public abstract double GetDetailBindingInFt(RebarBarType rebarBarType);
        
        public abstract int GetIntersectionDetailsEndCover();

        public List<Line> OffsetLocationLines
        {
            get
            {
                var p0 = LocationLine.GetEndPoint(0);
                var p1 = LocationLine.GetEndPoint(1);
                // Uses the same sideways vector as the plane normal. With axis (1,0,0), up (0,0,1)
                // and width 0.6 ft, the first line is shifted by y − 0.3 and the second by y +
                // 0.3, so the two lines lie on the two faces.
                var crossNormal = LocationLine.Direction.CrossProduct(UpDirection);
                return new List<Line>
                {
                    Line.CreateBound(p0 + (crossNormal * (Width / 2.0)), p1 + (crossNormal * (Width / 2.0))),
                    Line.CreateBound(p0 - (crossNormal * (Width / 2.0)), p1 - (crossNormal * (Width / 2.0)))
                };
            }
        }
        
        /// <summary>
        /// Объединенное солид конструкции со всех вырезающих конструкций
        /// </summary>
        /// <returns></returns>
        public Solid GetUnionSolid()
        {
            if (_unionSolid == null)
            {
                // Starts from the element's own solid and merges each dependent solid into it one
                // at a time. If there are none, the cached result is just Solid.
                var result = Solid;
                foreach (var element in GetDependedSolids())
                {
                    result = BooleanOperationsUtils.ExecuteBooleanOperation(
                        result, element, BooleanOperationsType.Union);
                }

                _unionSolid = result;
            }
            
            return _unionSolid;
        }

        protected abstract IEnumerable<Solid> GetDependedSolids();

        /// <summary>
        /// Событие наличия элемента с текущего Id в документе
        /// </summary>
        /// <returns></returns>
        public bool StillExists()
        {
            // Looks the Id up in whichever document is active at call time.
            return ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(Id) != null;
        }

        /// <summary>
        /// Очистка кэша по элементу
        /// </summary>
        public abstract void ClearAnalysisCache();
    }
}
