using System;
using Autodesk.Revit.DB;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Utils;

namespace elmeVio.Models.ShapeHolders
{
    /// <summary>
    /// Базовый класс для L-образных опорных объекта полки
    /// </summary>
    public abstract class BaseLShapedHolder : BaseShapeHolder
    {
        /// <inheritdoc />
        protected BaseLShapedHolder(XYZ elbowPoint, XYZ endsVector, double horizontalLength)
        {
            // Derived constructors must call CreateShape themselves once their own fields are set,
            // because the base constructor does not build Shape.
            ElbowPoint = elbowPoint;
            EndsVector = endsVector;
            HorizontalLength = horizontalLength;
        }

        /// <summary>
        /// Creating of shape
        /// </summary>
        public abstract void CreateShape();

        /// <summary>
        /// Вектор направления горизонтального луча от изгиба
        /// </summary>
        public XYZ EndsVector { get; }

        /// <summary>
        /// Положение точки изгиба (вычисляется)
        /// </summary>
        public XYZ ElbowPoint { get; protected set; }

        /// <summary>
        /// Вспомогательная вертикальная линия для поиска проекции
        /// </summary>
        public Line HelpPerpendicularLine { get; protected set; }

        /// <summary>
        /// Длина горизонтального луча ("полки")
        /// </summary>
        public double HorizontalLength { get; }

        /// <summary>
        /// Длина вертикального луча (вычисляется)
        /// </summary>
        public double VerticalLength { get; protected set; }

        /// <summary>
        /// Ключ группировки. <see cref="IBottomPosition"/>
        /// </summary>
        public string GroupingKey =>
            $"{Math.Round(EndsVector.X, 2)}:{Math.Round(EndsVector.Y, 2)}:{Math.Round(EndsVector.Z, 2)}:{Math.Round(VerticalLength, 2)}";

        /// <summary>
        /// Проверка пересечений текущего и переданного объекта
        /// </summary>
        /// <param name="shapeHolder"></param>
        /// <returns></returns>
        public bool Intersect(BaseLShapedHolder shapeHolder)
        {
            // A holder with no built shape never intersects anything; the argument's Shape is
            // passed on without a null check.
            if (Shape == null)
                return false;

            foreach (Curve shapeCurve in Shape)
            {
                if (GeomUtils.HasIntersection(shapeHolder.Shape, shapeCurve))
                    return true;
            }

            return false;
        }
    }
}
