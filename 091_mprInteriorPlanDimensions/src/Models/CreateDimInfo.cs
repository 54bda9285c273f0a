namespace mprInteriorPlanDimensions.Models
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using Wrappers;

    /// <summary>
    /// Информация о создаваемом размере
    /// </summary>
    public class CreateDimInfo
    {
        /// <summary>
        /// Backing field, so that every assignment of DimLine goes through the setter and rebuilds
        /// Plane.
        /// </summary>
        private Line _dimLine;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDimInfo"/> class.
        /// </summary>
        /// <param name="dimLine">Ось размера</param>
        public CreateDimInfo(Line dimLine)
        {
            DimLine = dimLine;
            // The plane holds the dimension line and the vertical. Its normal is the horizontal
            // perpendicular to the line: for a line along X, (1,0,0) × (0,0,1) = (0,-1,0).
            Plane = Plane.CreateByNormalAndOrigin(DimLine.Direction.CrossProduct(XYZ.BasisZ), DimLine.GetEndPoint(0));
            References = new List<ReferenceWrapper>();
        }

        /// <summary>
        /// Gets links to <see cref="Face"/> (<see cref="PlanarFace"/>), that gives origins to meansurments
        /// </summary>
        public List<ReferenceWrapper> References { get; }

        /// <summary>
        /// Gets line for dimension
        /// </summary>
        public Line DimLine
        {
            get => _dimLine;
            private set
            {
                _dimLine = value;
                // Plane has to follow every change of DimLine, or a moved or stretched dimension
                // would keep its old plane.
                Plane = Plane.CreateByNormalAndOrigin(value.Direction.CrossProduct(XYZ.BasisZ), value.GetEndPoint(0));
            }
        }

        /// <summary>
        /// Gets plane of dimension
        /// </summary>
        public Plane Plane { get; private set; }

        /// <summary>
        /// Перемещаем созадваемый размер
        /// </summary>
        /// <param name="translation">Векора перемещения</param>
        public void Move(XYZ translation)
        {
            // A translation keeps the direction, so the plane normal stays the same and only its
            // origin shifts.
            DimLine = (Line)DimLine.CreateTransformed(Transform.CreateTranslation(translation));
        }

        /// <summary>
        /// Растягивает линию размера до указанной точки
        /// </summary>
        /// <param name="pt">Точка до которой нужно растянуть</param>
        public void EnlargeToPoint(XYZ pt)
        {
            // Taking the two furthest of three points means a point between the current ends
            // leaves the line unchanged. The point is expected to lie on the line's straight line.
            var points = new List<XYZ> { pt, DimLine.GetEndPoint(0), DimLine.GetEndPoint(1) };
            var (end1, end2) = points.GetFurthestPoints();
            DimLine = Line.CreateBound(end1, end2);
        }

        /// <summary>
        /// Попытка присоединить к текущему линии переданный размер
        /// </summary>
        /// <param name="otherDimInfo">Рассматриваемый размер</param>
        /// <returns>Возвращает true - в случае успеха</returns>
        public bool TryAdd(CreateDimInfo otherDimInfo)
        {
            // проверяем, параллельны ли линии
            if (!DimLine.IsParallelTo(otherDimInfo.DimLine)) return false;

            // проверяем, лежат ли размерные линии на одной прямой
            if (!DimLine.IsLieOnSameStraightLine(otherDimInfo.DimLine)) return false;

            // The lines are collinear here, so the two furthest of the four ends span both. For
            // example, 0–3 and 2–5 along X give 0–5. A gap is bridged as well: 0–1 and 4–5 also
            // give 0–5.
            var pts = new List<XYZ>
            {
                DimLine.GetEndPoint(0), DimLine.GetEndPoint(1), otherDimInfo.DimLine.GetEndPoint(0),
                otherDimInfo.DimLine.GetEndPoint(1)
            };
            var (end1, end2) = pts.GetFurthestPoints();

            // растягиваем линию, понятно, что новый размер может оказаться не оригинальной длины, т.к. в случае выравнивания, при создании
            // общий размер растягивается или укарачивается, соответствуя параллельным линиям размеров. Чтобы в этом случае выровнялся
            // и размер, надо пересоздать его
            DimLine = Line.CreateBound(end1, end2);

            // записываем привязки к ранее созданному
            References.AddRange(otherDimInfo.References);

            // This info now also holds the other one's references. Duplicates are not filtered
            // out.
            return true;
        }
    }
}
