namespace pelteTra.Model
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Линия выноски: от острия (первая вершина) до полки или текста (последняя вершина)
    /// </summary>
    public class LeaderLine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeaderLine"/> class.
        /// </summary>
        /// <param name="vertices">Вершины линии</param>
        /// <param name="isTextOnRight">Текст справа от последней вершины</param>
        public LeaderLine(List<Point3d> vertices, bool isTextOnRight)
        {
            Vertices = vertices;
            IsTextOnRight = isTextOnRight;
        }

        public List<Point3d> Vertices { get; }

        public bool IsTextOnRight { get; }

        /// <summary>
        /// Имя блока стрелки: null - не задавать, пустая строка - стрелка по умолчанию
        /// </summary>
        public string ArrowBlockName { get; set; }

        /// <summary>
        /// Размер стрелки, если найден
        /// </summary>
        public double? ArrowSize { get; set; }
    }
}
