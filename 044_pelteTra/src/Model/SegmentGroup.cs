namespace pelteTra.Model
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Связная группа отрезков (возможная выноска)
    /// </summary>
    public class SegmentGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentGroup"/> class.
        /// </summary>
        /// <param name="nodes">Узлы группы</param>
        /// <param name="segments">Отрезки группы</param>
        public SegmentGroup(List<Node> nodes, List<Segment> segments)
        {
            Nodes = nodes;
            Segments = segments;
            var points = segments.SelectMany(s => new[] { s.StartPoint, s.EndPoint })
                .Concat(nodes.Select(n => n.Point))
                .ToList();
            MinX = points.Min(p => p.X);
            MinY = points.Min(p => p.Y);
            MaxX = points.Max(p => p.X);
            MaxY = points.Max(p => p.Y);
        }

        public List<Node> Nodes { get; }

        public List<Segment> Segments { get; }

        /// <summary>
        /// Штрихи стрелок, присоединенные к узлам группы
        /// </summary>
        public List<Segment> Barbs { get; } = new List<Segment>();

        /// <summary>
        /// Узлы, у которых найдена стрелка
        /// </summary>
        public HashSet<Node> ArrowNodes { get; } = new HashSet<Node>();

        /// <summary>
        /// Свободные концы: узлы с одним отрезком
        /// </summary>
        public IEnumerable<Node> EndNodes => Nodes.Where(n => n.Segments.Count == 1);

        /// <summary>
        /// Есть замкнутый контур: в связной группе без контуров отрезков на один меньше, чем узлов
        /// </summary>
        public bool HasLoop => Segments.Count >= Nodes.Count;

        public double MinX { get; }

        public double MinY { get; }

        public double MaxX { get; }

        public double MaxY { get; }
    }
}
