namespace pelteTra.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Исходный текст (однострочный или многострочный)
    /// </summary>
    public class SourceText
    {
        private SourceText(Entity entity, List<string> lines, double height, double rotation, List<Point3d> corners)
        {
            Entity = entity;
            Lines = lines;
            Height = height;
            Rotation = rotation;
            Corners = corners;
        }

        /// <summary>
        /// Примитив текста
        /// </summary>
        public Entity Entity { get; }

        /// <summary>
        /// Непустые строки текста без форматирования, сверху вниз
        /// </summary>
        public List<string> Lines { get; }

        /// <summary>
        /// Высота текста
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Угол поворота в радианах
        /// </summary>
        public double Rotation { get; }

        /// <summary>
        /// Углы рамки текста в мировой системе
        /// </summary>
        public List<Point3d> Corners { get; }

        /// <summary>
        /// Создает исходный текст из примитива. Возвращает null, если в тексте нет ни одной непустой строки
        /// </summary>
        /// <param name="entity">Однострочный или многострочный текст</param>
        public static SourceText Create(Entity entity)
        {
            IEnumerable<string> lines;
            double height;
            double rotation;
            Point3d basePoint;
            switch (entity)
            {
                case DBText dbText:
                    lines = new[] { dbText.TextString };
                    height = dbText.Height;
                    rotation = dbText.Rotation;
                    basePoint = dbText.Position;
                    break;
                case MText mText:
                    lines = mText.Text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                    height = mText.TextHeight;
                    rotation = mText.Rotation;
                    basePoint = mText.Location;
                    break;
                default:
                    return null;
            }

            var nonEmptyLines = lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (nonEmptyLines.Count == 0)
                return null;

            return new SourceText(entity, nonEmptyLines, height, rotation, GetCorners(entity, rotation, basePoint));
        }

        private static List<Point3d> GetCorners(Entity entity, double rotation, Point3d basePoint)
        {
            // The extents of a turned text are not its frame, so a copy is turned back to zero
            // angle, measured, and its frame turned again.
            Extents3d extents;
            using (var copy = (Entity)entity.Clone())
            {
                copy.TransformBy(Matrix3d.Rotation(-rotation, Vector3d.ZAxis, basePoint));
                extents = copy.GeometricExtents;
            }

            var min = extents.MinPoint;
            var max = extents.MaxPoint;
            var turn = Matrix3d.Rotation(rotation, Vector3d.ZAxis, basePoint);
            return new List<Point3d>
            {
                new Point3d(min.X, min.Y, basePoint.Z).TransformBy(turn),
                new Point3d(max.X, min.Y, basePoint.Z).TransformBy(turn),
                new Point3d(max.X, max.Y, basePoint.Z).TransformBy(turn),
                new Point3d(min.X, max.Y, basePoint.Z).TransformBy(turn)
            };
        }
    }
}
