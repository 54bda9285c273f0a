using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprInteriorPlanDimensions.Utils;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Базовый класс для семейства вертикальной ориентации
    /// </summary>
    public class BaseVerticalElementWrapper : BaseSolidElementWrapper
    {
        private Line _rightRay;
        private Line _leftRay;
        private Line _upRay;
        private Line _downRay;
        
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="BaseVerticalElementWrapper"/> .
        /// </summary>
        /// <param name="element">Выбранный элемент</param>
        public BaseVerticalElementWrapper(SelectedElementWrapper element)
            : base(element)
        {
            FamilyInstance = (FamilyInstance)element.Element;
            Define();
        }

        /// <summary>
        /// Семейство
        /// </summary>
        public FamilyInstance FamilyInstance { get; }

        /// <summary>
        /// Точка вставки семейства
        /// </summary>
        public LocationPoint LocationPoint { get; private set; }

        /// <summary>
        /// Точка вставки, трансформированная на нулевую высоту
        /// </summary>
        public XYZ ZeroPlaneLocationPoint { get; private set; }

        /// <summary>
        /// Минимальный угол поворота
        /// </summary>
        public double MinRotation { get; private set; }

        /// <summary>
        /// Получить ссылку вставки
        /// </summary>
        /// <param name="normalDirection">Направление, в котором нужно получить ссылку</param>
        public Reference GetCenterNamedReference(XYZ normalDirection)
        {
            // This picks the ray most aligned with normalDirection. An up or down ray gives the
            // CenterFrontBack reference, and a left or right ray gives CenterLeftRight.
            // FirstOrDefault may return null if the family has no such reference.
            var ray = GetRays().OrderBy(r => r.Direction.DotProduct(normalDirection)).Last();

            return ray.IsParallelTo(_upRay, 0.000000001)
                ? FamilyInstance.GetReferences(FamilyInstanceReferenceType.CenterFrontBack).FirstOrDefault()
                : FamilyInstance.GetReferences(FamilyInstanceReferenceType.CenterLeftRight).FirstOrDefault();
        }

        /// <summary>
        /// Получить направление вверх
        /// </summary>
        /// <param name="viewUpDirection">Направление вверх вида для определения приопритета</param>
        public XYZ GetUpDirection(XYZ viewUpDirection)
        {
            // When the pile's own up axis already matches the view's up axis within 0.0001, the
            // view vector itself is returned. Otherwise the pile axis closest to the view's up
            // direction is returned.
            if (Math.Abs(_upRay.Direction.DotProduct(viewUpDirection) - 1) < 0.0001)
                return viewUpDirection;
            return GetRays().OrderBy(r => r.Direction.DotProduct(viewUpDirection)).Last().Direction;
        }

        /// <summary>
        /// Получить направление вправо
        /// </summary>
        /// <param name="viewRightDirection">Направление вправо вида для определения приопритета</param>
        public XYZ GetRightDirection(XYZ viewRightDirection)
        {
            if (Math.Abs(_rightRay.Direction.DotProduct(viewRightDirection) - 1) < 0.0001)
                return viewRightDirection;
            return GetRays().OrderBy(r => r.Direction.DotProduct(viewRightDirection))
                .Last()
                .Direction;
        }

        /// <summary>
        /// Свая пересекает ось
        /// </summary>
        /// <param name="grid">Ось</param>
        /// <returns>
        ///   <c>true</c> if the specified grid is intersect; otherwise, <c>false</c>.
        /// </returns>
        public bool IsIntersectGrid(LinearGridWrapper grid)
        {
            foreach (var face in Faces)
            {
                // The grid is raised to each face's height and moved into family coordinates
                // before testing, because the faces are in the family's own coordinate system.
                var facePoint = RenbeRia.Utils.GeometryUtils.GetAllPoint(face.Face).ToList().GetCenterPoint();

                // линия оси трансформируется на высоту грани
                var lineTransformedToFaceHeight = Line.CreateBound(
                    new XYZ(grid.StartPoint.X, grid.StartPoint.Y, facePoint.Z), 
                    new XYZ(grid.EndPoint.X, grid.EndPoint.Y, facePoint.Z));

                // линия оси трансформируется в систему координат семейства
                var lineTransformedToFamilyCoordinates = SelectedElement.TransformInverseLine(lineTransformedToFaceHeight);

                var intersect = face.Face.Intersect(lineTransformedToFamilyCoordinates, out IntersectionResultArray result);

                if (intersect == SetComparisonResult.Overlap && (result != null && !result.IsEmpty))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Элемент лежит на одной прямой. То есть перпендикулярная прямая этого элемента также находится и на этом
        /// объекте
        /// </summary>
        /// <param name="otherElement">Другой элемент</param>
        /// <param name="direction">Направление</param>
        /// <returns>
        ///   <c>true</c> if [is lie on same straight line with] [the specified other element]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLieOnSameStraightLineWith(BaseVerticalElementWrapper otherElement, XYZ direction)
        {
            // A bound line 1000 feet each way along the direction stands in for an infinite line.
            // HasPoint uses Revit's tolerance, so the centres must be collinear almost exactly.
            var l = Line.CreateBound(ZeroPlaneLocationPoint - direction * 1000, ZeroPlaneLocationPoint + direction * 1000);
            return l.HasPoint(otherElement.ZeroPlaneLocationPoint);
        }

        private IEnumerable<Line> GetRays()
        {
            yield return _upRay;
            yield return _leftRay;
            yield return _downRay;
            yield return _rightRay;
        }

        private void Define()
        {
            if (!IsDefined)
                return;
            if (FamilyInstance == null)
            {
                IsDefined = false;
                return;
            }

            // Line-based or unplaced instances have no point location, and such wrappers are
            // marked as not defined.
            if (!(FamilyInstance.Location is LocationPoint locationPoint) || locationPoint.Point == null)
            {
                IsDefined = false;
                return;
            }

            // Точка привязки
            LocationPoint = locationPoint;

            // Точка привязки положенной на нулевую ось
            ZeroPlaneLocationPoint = SelectedElement.TransformXyz(new XYZ(
                LocationPoint.Point.X,
                LocationPoint.Point.Y,
                0));

            // Узнаем угол вращения
            MinRotation = locationPoint.Rotation;

            // Избавляемся от большого угла вращения. Очищаем его от
            // полных оборотов, через 360 градусов
            var oneFullRotation = 360.DegreeToRadian();
            // Only full turns above 360 degrees are removed, so the rotation stays in the range
            // (-∞, 2π]. For example, 7.0 rad becomes about 0.717 rad. Negative angles are left as
            // they are, so TryAdd treats equal orientations written with different signs as
            // different.
            while (MinRotation > oneFullRotation)
            {
                MinRotation = MinRotation + -oneFullRotation;
            }

            // Результирующая матрица
            // Трансформируется по точке вставки
            var t = Transform.CreateRotationAtPoint(XYZ.BasisZ, MinRotation, ZeroPlaneLocationPoint);

            // исходные  Лучи. Трансформируются матрицей поворота
            _rightRay = (Line)Line.CreateUnbound(ZeroPlaneLocationPoint, XYZ.BasisX).CreateTransformed(t);
            _leftRay = (Line)Line.CreateUnbound(ZeroPlaneLocationPoint, XYZ.BasisX.Negate()).CreateTransformed(t);
            _upRay = (Line)Line.CreateUnbound(ZeroPlaneLocationPoint, XYZ.BasisY).CreateTransformed(t);
            _downRay = (Line)Line.CreateUnbound(ZeroPlaneLocationPoint, XYZ.BasisY.Negate()).CreateTransformed(t);
        }
    }
}
