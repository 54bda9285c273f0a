namespace mprInteriorPlanDimensions.Models
{
    using System.Collections.Generic;
    using Wrappers;

    /// <summary>
    /// Информация об изменённом размере
    /// </summary>
    public class MappedDimension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MappedDimension"/> class.
        /// </summary>
        public MappedDimension()
        {
            // The lists start empty rather than null so callers can add to them straight away. The
            // setters can still replace them.
            ParallelWalls = new List<LinearWallWrapper>();
            PerpendicularWalls = new List<LinearWallWrapper>();
            Grids = new List<LinearGridWrapper>();
        }

        /// <summary>
        /// Gets or sets информация-анализ проставленного профильного размера
        /// </summary>
        /// <remarks>Если null, то это размер направляющей</remarks>
        public AnalyticDimension AnalyticDimension { get; set; }

        /// <summary>
        /// Gets or sets стены, которые параллельны сечению
        /// </summary>
        public List<LinearWallWrapper> ParallelWalls { get; set; }

        /// <summary>
        /// Gets or sets стены, которые перпендикулярны сечению
        /// </summary>
        public List<LinearWallWrapper> PerpendicularWalls { get; set; }

        /// <summary>
        /// Gets or sets оси, которые входят в сечение
        /// </summary>
        public List<LinearGridWrapper> Grids { get; set; }
    }
}
