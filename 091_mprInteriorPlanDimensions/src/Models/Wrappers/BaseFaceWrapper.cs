using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Базовый класс для грани
    /// </summary>
    public abstract class BaseFaceWrapper
    {
        /// <summary>
        /// Инициализация экземпляра класса <see cref="BaseFaceWrapper"/> .
        /// </summary>
        /// <param name="face">Грань</param>
        protected BaseFaceWrapper(Face face)
        {
            Face = face;
            var bb = face.GetBoundingBox();

            // Вычисление центрального UV точка грани
            var uv = (bb.Min + bb.Max) / 2;
            CenterPoint = face.Evaluate(uv);
            Normal = face.ComputeNormal(uv);
            Edges = Face.EdgeLoops
                .OfType<EdgeArray>()
                .SelectMany(a => a.OfType<Edge>())
                .ToList();
            Neighbours = new List<BaseFaceWrapper>();
        }

        /// <summary>
        /// Грань
        /// </summary>
        public Face Face { get; }

        /// <summary>
        /// Центральная точка
        /// </summary>
        public XYZ CenterPoint { get; }

        /// <summary>
        /// Нормаль
        /// </summary>
        public XYZ Normal { get; protected set; }

        /// <summary>
        /// Ребра
        /// </summary>
        public List<Edge> Edges { get; }

        /// <summary>
        /// Соседние грани
        /// </summary>
        public List<BaseFaceWrapper> Neighbours { get; }
    }
}
