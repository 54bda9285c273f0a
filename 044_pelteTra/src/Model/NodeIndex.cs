namespace pelteTra.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.Geometry;
    using Utils;

    /// <summary>
    /// Указатель узлов: концы отрезков, лежащие ближе допуска, попадают в один узел
    /// </summary>
    public class NodeIndex
    {
        /// <summary>
        /// Concurrent ends lie within a tenth of the nearest text height.
        /// </summary>
        private const double ToleranceFactor = 0.1;

        private readonly List<SourceText> _texts;
        private readonly List<Node> _nodes = new List<Node>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeIndex"/> class.
        /// </summary>
        /// <param name="texts">Тексты, по высоте которых берутся допуски (не пустой список)</param>
        public NodeIndex(List<SourceText> texts)
        {
            _texts = texts;
        }

        /// <summary>
        /// Узел в точке: ближайший из узлов в пределах допуска, иначе новый
        /// </summary>
        public Node GetOrCreate(Point3d point)
        {
            var existing = _nodes
                .Select(n => (Node: n, Distance: GeometryUtils.Distance2D(n.Point, point)))
                .Where(p => p.Distance <= ToleranceFactor * p.Node.NearestTextHeight)
                .OrderBy(p => p.Distance)
                .Select(p => p.Node)
                .FirstOrDefault();
            return existing ?? Create(point);
        }

        /// <summary>
        /// Новый узел в точке, даже если рядом есть другой
        /// </summary>
        public Node Create(Point3d point)
        {
            var node = new Node(point, GetNearestTextHeight(point));
            _nodes.Add(node);
            return node;
        }

        private double GetNearestTextHeight(Point3d point)
        {
            return _texts
                .OrderBy(t => LocalBox.FromPoints(t.Corners, t.Rotation).DistanceToPoint(GeometryUtils.ToLocal(point, t.Rotation)))
                .First()
                .Height;
        }
    }
}
