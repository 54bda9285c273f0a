/*
 * Pins a dependent point to a circle, either at its center or at a fixed polar angle, and keys it
 * by the circle's GUID. GetCircleGeometryRelation derives the angle from a point lying on the
 * circle. GetPointOnGeometry rebuilds the point from that angle and the circle's current center
 * and radius, so a change of center or radius moves the point with the circle.
 */
using System;
using System.Windows;
using ModPlusAPI.DrawingControl.Geometry;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Relations
{
    /// <summary>
    /// Связь, для связи объекта с кругом
    /// </summary>
    public class CircleGeomRelation : BaseGeomRelation
    {
        /// <summary>
        /// Признак, должна ли точка выравниваться по центру круга
        /// </summary>
        private readonly bool m_bAttachToCircleCenter = false;

        /// <summary>
        /// Угол расположения точки в окружности
        /// </summary>
        private readonly double m_AngleRad = 0;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected CircleGeomRelation(Guid circleGeomGUID, double angleRad, bool bAttachToCenter, bool bIsInternalCompositeRelation) : base(circleGeomGUID, bIsInternalCompositeRelation)
        {
            // When the factory builds the relation, this angle is in radians within [0, 2π),
            // measured about the center from the positive x axis.
            m_AngleRad = angleRad;
            m_bAttachToCircleCenter = bAttachToCenter;
        }

        /// <summary>
        /// Публичный геттер m_bAttachToCircleCenter
        /// </summary>
        public bool AttachToCircleCenter => m_bAttachToCircleCenter;

        /// <summary>
        /// Публичный геттер m_AngleRad
        /// </summary>
        public double AngleRad => m_AngleRad;

        /// <summary>
        /// Копирует текушую связь
        /// </summary>
        public override IGeometryRelation Clone(IGeometry newGeom, bool bIsInternalCompositeRelation)
        {
            if (newGeom == null)
                return null;

            if (!(newGeom is Circle circleGeom))
                return null;

            // Rebinds the relation to the new circle's GUID and keeps the angle and the center
            // flag. A null or non-circle argument yields null.
            return new CircleGeomRelation(circleGeom.GeometryGuid, AngleRad, AttachToCircleCenter, bIsInternalCompositeRelation);
        }

        /// <summary>
        /// Вычисляет координаты точки геометрии по геометрии и её связи
        /// </summary>
        public bool GetPointOnGeometry(Circle circleGeom, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);

            if (circleGeom == null)
                return false;

            if (GeometryGuid != circleGeom.GeometryGuid)
                return false;

            if (m_bAttachToCircleCenter)
            {
                pointOnGeom = circleGeom.CenterPoint;
                return true;
            }

            // A vector of the current radius length along the x axis is rotated through the stored
            // angle and then added to the center.
            var vec = new Vector(circleGeom.Radius, 0);
            vec = GeometryUtils.RotateRadians(vec, m_AngleRad);

            pointOnGeom = circleGeom.CenterPoint + vec;
            return true;
        }

        /// <summary>
        /// Возвращает связь на основе припятия объекта к геометрии круга
        /// </summary>
        public static CircleGeomRelation GetCircleGeometryRelation(Circle circleGeom, Point pntOnCircle)
        {
            if (circleGeom == null)
                return null;

            var circleDist = Math.Pow(pntOnCircle.X - circleGeom.CenterPoint.X, 2) + Math.Pow(pntOnCircle.Y - circleGeom.CenterPoint.Y, 2);
            var radiusPow = Math.Pow(circleGeom.Radius, 2);

            // Squared distances are compared at the default 1e-6 precision. A point off the circle
            // is accepted only when it matches the center, which gives a center-attached relation.
            if (MathUtils.DNE(circleDist, radiusPow))
            {
                var point = circleGeom.CenterPoint;
                if (MathUtils.DEQ(point.X, pntOnCircle.X) && MathUtils.DEQ(point.Y, pntOnCircle.Y))
                    return new CircleGeomRelation(circleGeom.GeometryGuid, 0, true, false);

                return null;
            }

            var ang = Math.Atan2(pntOnCircle.Y - circleGeom.CenterPoint.Y, pntOnCircle.X - circleGeom.CenterPoint.X);
            // Atan2 returns values in (-π, π], so negative results are shifted up. For center (1,
            // 1) and point (1, -1), the result of -π/2 is stored as 3π/2.
            if (ang < 0)
                ang += 2 * Math.PI;

            return new CircleGeomRelation(circleGeom.GeometryGuid, ang, false, false);
        }
    }
}
