namespace lanvaZo.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using lanvaZo.Enums;
    using lanvaZo.Extensions;

    /// <summary>
    /// Обёртка для колонн
    /// </summary>
    public class ColumnWrapper : Wrapper
    {
        /// <summary>
        /// The axis, faces and section type are computed only on first access, because each one
        /// walks the column solid.
        /// </summary>
        private readonly Lazy<Line> _axisLine;
        private readonly Lazy<List<Face>> _verticalFaces;
        private readonly Lazy<ColumnSectionType> _sectionType;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ColumnWrapper"/>.
        /// </summary>
        /// <param name="element">Колонна</param>
        /// <param name="revitLinkInstance">Экземпляр связи Revit, если колонна находится внутри дочернего документа</param>
        public ColumnWrapper(FamilyInstance element, RevitLinkInstance revitLinkInstance = null) 
            : base(element, revitLinkInstance)
        {
            // With a null element the lazy fields stay null, so reading AxisLine, VerticalFaces or
            // SectionType would throw; check IsValidElement first.
            if (element == null)
                IsValidElement = false;
            else
            {
                RevitColumn = element;
                // For a linked column the geometry lives in the link document, not in the host
                // document.
                Doc = revitLinkInstance?.GetLinkDocument() ?? element.Document;
                _axisLine = new Lazy<Line>(GetAxisLine);
                _verticalFaces = new Lazy<List<Face>>(GetVerticalFaces);
                _sectionType = new Lazy<ColumnSectionType>(DetermineSectionType);
            }
        }

        /// <summary>
        /// Является ли элемент корректным
        /// </summary>
        public bool IsValidElement { get; set; } = true;

        /// <summary>
        /// Колонна
        /// </summary>
        public FamilyInstance RevitColumn { get; }

        /// <summary>
        /// Документ, в котором размещена колонна
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Линия, лежащая на оси колонны
        /// </summary>
        public Line AxisLine => _axisLine.Value;

        /// <summary>
        /// Вертикальные грани колонны
        /// </summary>
        public List<Face> VerticalFaces => _verticalFaces.Value;

        /// <summary>
        /// Тип сечения колонны
        /// </summary>
        public ColumnSectionType SectionType => _sectionType.Value;

        /// <inheritdoc />
        protected override Solid GetSolid()
        {
            // When an element returns several solids, the one with the largest volume is taken as
            // the column body; if there are none, the wrapper is marked invalid.
            var solid = GeometryExtensions.GetSolidsFromElement(RevitColumn, LinkTransform, true)
                .OrderBy(s => s.Volume)
                .LastOrDefault();

            if (solid == null)
                IsValidElement = false;

            return solid;
        }

        /// <inheritdoc />
        protected override XYZ GetTopPoint()
        {
            var points = GeometryExtensions.GetPointsFromSolid(ElementSolid);
            // Returns XYZ.Zero rather than null when the solid has no points, so callers cannot
            // tell an empty solid from a real point at the origin.
            return points.Any()
                ? points.OrderBy(p => p.Z).Last()
                : XYZ.Zero;
        }

        /// <summary>
        /// Получает линию, лежащую на оси колонны
        /// </summary>
        /// <returns>Линия оси колонны или null, если не удалось определить</returns>
        private Line GetAxisLine()
        {
            if (ElementSolid == null)
                return null;

            // Получаем все точки солида колонны
            var pts = GeometryExtensions.GetPointsFromSolid(ElementSolid);
            if (!pts.Any())
                return null;

            // Находим точки верхнего и нижнего основания
            var bottomPoint = pts.OrderBy(p => p.Z).First();
            // Points closer than 0.01 ft to the lowest and highest Z are taken as the base
            // vertices; their averaged X and Y give the centre of each end.
            var topPoint = pts.OrderBy(p => p.Z).Last();

            // Находим центральные точки оснований
            var bottomCenter = new XYZ(
                pts.Where(p => Math.Abs(p.Z - bottomPoint.Z) < 0.01).Average(p => p.X),
                pts.Where(p => Math.Abs(p.Z - bottomPoint.Z) < 0.01).Average(p => p.Y),
                bottomPoint.Z);

            var topCenter = new XYZ(
                pts.Where(p => Math.Abs(p.Z - topPoint.Z) < 0.01).Average(p => p.X),
                pts.Where(p => Math.Abs(p.Z - topPoint.Z) < 0.01).Average(p => p.Y),
                topPoint.Z);

            // Line.CreateBound throws if the two centres are closer than the Revit tolerance, for
            // example when the solid is flat.
            return Line.CreateBound(bottomCenter, topCenter);
        }

        /// <summary>
        /// Получает вертикальные грани колонны (боковые грани)
        /// </summary>
        /// <returns>Список вертикальных граней</returns>
        private List<Face> GetVerticalFaces()
        {
            if (ElementSolid == null)
                return new List<Face>();

            var verticalFaces = new List<Face>();
            
            // Ищем грани, которые расположены вертикально
            foreach (Face face in ElementSolid.Faces)
            {
                if (face is PlanarFace pFace)
                {
                    // Проверяем, является ли грань вертикальной (нормаль почти горизонтальна)
                    var normal = pFace.FaceNormal;
                    // A face counts as vertical when its normal has |Z| < 0.1, about 84° or more
                    // from vertical; e.g. a wall face tilted 5° still passes.
                    if (Math.Abs(normal.DotProduct(XYZ.BasisZ)) < 0.1)
                    {
                        verticalFaces.Add(pFace);
                    }
                }
            }

            return verticalFaces;
        }

        /// <summary>
        /// Определяет тип сечения колонны на основе геометрии
        /// </summary>
        /// <returns>Тип сечения колонны</returns>
        private ColumnSectionType DetermineSectionType()
        {
            var verticalFaces = VerticalFaces;
            
            // With no planar vertical faces the column is classed as cylindrical, because curved
            // side faces are never collected.
            if (verticalFaces.Count == 0)
                return ColumnSectionType.Cylindrical;

            // Проверяем, является ли сечение прямоугольным (обычно 4 вертикальные грани)
            if (verticalFaces.Count == 4 && verticalFaces.All(f => f is PlanarFace))
            {
                return ColumnSectionType.Rectangular;
            }

            // Проверяем, является ли сечение цилиндрическим
            // Это можно определить по наличию CylindricalFace в солиде
            bool hasCylindricalFace = ElementSolid.Faces.Cast<Face>()
                .Any(f => f is CylindricalFace);

            if (hasCylindricalFace)
            {
                return ColumnSectionType.Cylindrical;
            }

            // Если много вертикальных граней, возможно это сложное сечение
            if (verticalFaces.Count > 4)
            {
                return ColumnSectionType.Complex;
            }

            // По умолчанию возвращаем прямоугольное сечение
            return ColumnSectionType.Rectangular;
        }
    }
}
