namespace pelteTra.Model
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Узел графа линий: точка, в которой сходятся концы отрезков
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        /// <param name="point">Точка узла</param>
        /// <param name="nearestTextHeight">Высота ближайшего текста</param>
        public Node(Point3d point, double nearestTextHeight)
        {
            Point = point;
            NearestTextHeight = nearestTextHeight;
        }

        /// <summary>
        /// Точка узла (первый конец, попавший в узел)
        /// </summary>
        public Point3d Point { get; }

        /// <summary>
        /// Высота ближайшего к узлу текста; мерило допусков около узла
        /// </summary>
        public double NearestTextHeight { get; }

        /// <summary>
        /// Отрезки, сходящиеся в узле
        /// </summary>
        public List<Segment> Segments { get; } = new List<Segment>();
    }
}
