namespace pelteTra.Model
{
    using System;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Utils;

    /// <summary>
    /// Прямолинейный отрезок исходного примитива между двумя узлами
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Segment"/> class.
        /// </summary>
        public Segment(Entity sourceEntity, Node startNode, Node endNode, Point3d startPoint, Point3d endPoint)
        {
            SourceEntity = sourceEntity;
            StartNode = startNode;
            EndNode = endNode;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// Примитив, из которого взят отрезок
        /// </summary>
        public Entity SourceEntity { get; }

        public Node StartNode { get; }

        public Node EndNode { get; }

        /// <summary>
        /// Начальная точка (как в примитиве, а не точка узла)
        /// </summary>
        public Point3d StartPoint { get; }

        /// <summary>
        /// Конечная точка (как в примитиве, а не точка узла)
        /// </summary>
        public Point3d EndPoint { get; }

        /// <summary>
        /// Длина без учета координаты Z
        /// </summary>
        public double Length => GeometryUtils.Distance2D(StartPoint, EndPoint);

        /// <summary>
        /// Угол направления от начала к концу в плоскости XY, в радианах
        /// </summary>
        public double Angle => Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X);

        /// <summary>
        /// Узел на другом конце отрезка
        /// </summary>
        public Node GetOtherNode(Node node) => ReferenceEquals(node, StartNode) ? EndNode : StartNode;
    }
}
