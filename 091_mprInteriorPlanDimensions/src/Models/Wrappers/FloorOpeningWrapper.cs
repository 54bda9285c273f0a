using System.Collections.Generic;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Обертка для проема в перекрытии
    /// </summary>
    public class FloorOpeningWrapper
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="FloorOpeningWrapper"/> .
        /// </summary>
        public FloorOpeningWrapper()
        {
            PlanarFaces = new List<PlanarFaceWrapper>();
        }

        /// <summary>
        /// Грани проема
        /// </summary>
        public List<PlanarFaceWrapper> PlanarFaces { get; }
    }
}
