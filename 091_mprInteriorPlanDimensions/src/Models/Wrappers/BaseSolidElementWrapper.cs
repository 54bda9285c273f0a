using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprInteriorPlanDimensions.Utils;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Обертка для элемента, имеющего твердое тело
    /// </summary>
    public abstract class BaseSolidElementWrapper : BaseElementWrapper
    {
        /// <summary>
        /// Инициализация экземпляра класса <see cref="BaseSolidElementWrapper"/> .
        /// </summary>
        /// <param name="element">The element.</param>
        protected BaseSolidElementWrapper(SelectedElementWrapper element) : base(element)
        {
            Faces = new List<BaseFaceWrapper>();
            // IsDefined is checked first, so a derived wrapper that has already failed is not
            // processed further.
            Define();
        }

        /// <summary>
        /// Твердое тело элемента
        /// </summary>
        public Solid Solid { get; private set; }

        /// <summary>
        /// Грани элемента
        /// </summary>
        public List<BaseFaceWrapper> Faces { get; }

        /// <summary>
        /// Получить точку, расположенную на грани. Направление не может изменяться от вектора высоты
        /// </summary>
        /// <param name="direction">Направление ray линии</param>
        /// <param name="elevation">Координата высоты (второтепенна)</param>
        public XYZ GetPointOnFace(XYZ direction, double elevation)
        {
            var centerPoint = Solid.ComputeCentroid();

            // Создание ray линии, которая пересечет тело рода из первой точки, если нет,
            // то через точку с измененной высотой
            var pointsForTestRay = new List<XYZ> { centerPoint, centerPoint.GetWithZ(elevation) };

            foreach (var pointForRay in pointsForTestRay)
            {
                // The ray runs 1000 feet in the direction given, to reach past the far side of the
                // solid.
                var ray = Line.CreateBound(pointForRay, pointForRay + direction * 1000);

                var l = Solid.GetInsideLine(ray);

                if (l != null)
                    return l.GetEndPoint(1).GetWithZ(elevation);
            }

            // This throws when neither ray hits the body, so callers must be ready for an
            // exception here.
            throw new Exception("The test line did not hit a solid body");
        }

        private void Define()
        {
            if (!IsDefined)
                return;
            Solid = Element.GetSolid();
            if (Solid != null)
            {
                foreach (var geometryObject in Solid.Faces)
                {
                    // Only planar and cylindrical faces are wrapped; other face types are skipped.
                    // An element with none of these faces is marked as not defined.
                    switch (geometryObject)
                    {
                        case PlanarFace planarFace:
                            Faces.Add(new PlanarFaceWrapper(planarFace));
                            break;
                        case CylindricalFace c:
                            Faces.Add(new CylindricalFaceWrapper(c));
                            break;
                    }
                }
            }
            else
            {
                IsDefined = false;
                return;
            }

            if (Faces.Count == 0)
            {
                IsDefined = false;
            }
        }
    }
}
