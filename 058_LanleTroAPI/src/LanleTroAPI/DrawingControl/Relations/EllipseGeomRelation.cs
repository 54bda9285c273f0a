/*
 * Pins a dependent point to an ellipse, either at its center or along a ray from the center at a
 * fixed polar angle, and keys it by the ellipse's GUID. GetEllipseGeometryRelation accepts only
 * points on the ellipse or at its center, and stores the ray angle. GetPointOnGeometry intersects
 * that ray with the ellipse's current radii, so the point stays on the same ray when the ellipse
 * is resized.
 */
using System;
using System.Windows;
using ModPlusAPI.DrawingControl.Geometry;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Relations
{
    /// <summary>
    /// Связь, для связи объекта с эллипсом
    /// </summary>
    public class EllipseGeomRelation : BaseGeomRelation
    {
        /// <summary>
        /// Признак, должна ли точка выравниваться по центру эллипса
        /// </summary>
        private readonly bool m_bAttachToCircleCenter = false;

        /// <summary>
        /// Угол расположения точки в эллипсе
        /// </summary>
        private readonly double m_AngleRad = 0;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected EllipseGeomRelation(Guid ellipseGeomGUID, double angleRad, bool bAttachToCenter, bool bIsInternalCompositeRelation) : base(ellipseGeomGUID, bIsInternalCompositeRelation)
        {
            // This is the polar angle of the point as seen from the center, not the ellipse's
            // parametric angle. When the factory builds the relation, it lies in [0, 2π).
            m_AngleRad = angleRad;
            m_bAttachToCircleCenter = bAttachToCenter;
        }

        /// <summary>
        /// Публичный геттер m_bAttachToCircleCenter
        /// </summary>
        public bool AttachToCircleCenter
        {
            get
            {
                return m_bAttachToCircleCenter;
            }
        }

        /// <summary>
        /// Публичный геттер m_AngleRad
        /// </summary>
        public double AngleRad
        {
            get
            {
                return m_AngleRad;
            }
        }

        /// <summary>
        /// Копирует текушую связь
        /// </summary>
        public override IGeometryRelation Clone(IGeometry newGeom, bool bIsInternalCompositeRelation)
        {
            if (newGeom == null)
                return null;

            if (!(newGeom is Ellipse ellipseGeom))
                return null;

            return new EllipseGeomRelation(ellipseGeom.GeometryGuid, AngleRad, AttachToCircleCenter, bIsInternalCompositeRelation);
        }

        /// <summary>
        /// Вычисляет координаты точки геометрии по геометрии и её связи
        /// </summary>
        public bool GetPointOnGeometry(Ellipse ellipseGeom, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);

            if (ellipseGeom == null)
                return false;

            if (GeometryGuid != ellipseGeom.GeometryGuid)
                return false;

            if (m_bAttachToCircleCenter)
            {
                pointOnGeom = ellipseGeom.CenterPoint;
                return true;
            }

            // This intersects the ray at the stored angle with the ellipse, using x = rx·ry /
            // √(ry² + rx²·tan²θ). With rx 4, ry 2 and θ = π/4, this gives 8 / √20, about 1.789.
            var tempX = (ellipseGeom.RadiusX * ellipseGeom.RadiusY) / Math.Sqrt(Math.Pow(ellipseGeom.RadiusY, 2) + Math.Pow(ellipseGeom.RadiusX, 2) * Math.Pow(Math.Tan(m_AngleRad), 2));
            // The formula gives only a magnitude, so the sign is set by quadrant: x is negative
            // for angles strictly between π/2 and 3π/2, and y is negative for angles strictly
            // between π and 2π.
            if (MathUtils.DGT(m_AngleRad, Math.PI / 2) && MathUtils.DLT(m_AngleRad, 3 * Math.PI / 2))
                tempX *= -1;

            // This is the matching formula for y. At π/4 it also gives about 1.789, and 1.789²/16
            // + 1.789²/4 = 1. At θ = 0, dividing by tan²θ gives infinity, so y becomes 0 and the
            // point is (rx, 0).
            var tempY = (ellipseGeom.RadiusX * ellipseGeom.RadiusY) / Math.Sqrt(Math.Pow(ellipseGeom.RadiusX, 2) + Math.Pow(ellipseGeom.RadiusY, 2) / Math.Pow(Math.Tan(m_AngleRad), 2));
            if (MathUtils.DGT(m_AngleRad, Math.PI) && MathUtils.DLT(m_AngleRad, 2 * Math.PI))
                tempY *= -1;

            pointOnGeom = new Point(ellipseGeom.CenterPoint.X + tempX, ellipseGeom.CenterPoint.Y + tempY);
            return true;
        }

        /// <summary>
        /// Возвращает связь на основе припятия объекта к геометрии эллипса
        /// </summary>
        public static EllipseGeomRelation GetEllipseGeometryRelation(Ellipse ellipseGeom, Point pntOnEllipse)
        {
            if (ellipseGeom == null)
                return null;

            var ellipseDistance = new Point(pntOnEllipse.X - ellipseGeom.CenterPoint.X, pntOnEllipse.Y - ellipseGeom.CenterPoint.Y);

            // This is the implicit ellipse equation: its value is 1 for points on the ellipse, and
            // it is compared with 1 at 1e-6 precision.
            var radCheck = (Math.Pow(ellipseDistance.X, 2) / Math.Pow(ellipseGeom.RadiusX, 2)) + (Math.Pow(ellipseDistance.Y, 2) / Math.Pow(ellipseGeom.RadiusY, 2));

            if (MathUtils.DNE(radCheck, 1))
            {
                var point = ellipseGeom.CenterPoint;
                // A point off the ellipse is accepted only at the center, which gives a
                // center-attached relation with angle 0. Any other point yields null.
                if (MathUtils.DEQ(point.X, pntOnEllipse.X) && MathUtils.DEQ(point.Y, pntOnEllipse.Y))
                    return new EllipseGeomRelation(ellipseGeom.GeometryGuid, 0, true, false);

                return null;
            }

            var ang = Math.Atan2(pntOnEllipse.Y - ellipseGeom.CenterPoint.Y, pntOnEllipse.X - ellipseGeom.CenterPoint.X);
            if (ang < 0)
                ang += 2 * Math.PI;

            return new EllipseGeomRelation(ellipseGeom.GeometryGuid, ang, false, false);
        }
    }
}
