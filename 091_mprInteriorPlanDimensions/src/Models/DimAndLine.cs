namespace mprInteriorPlanDimensions.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Класс, описывающий размер и его привязку
    /// </summary>
    public class DimAndLine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DimAndLine"/> class.
        /// </summary>
        /// <param name="mappedDimension">Размер с линией привязки</param>
        public DimAndLine(MappedDimension mappedDimension)
        {
            // This constructor has no split dimensions. The list starts empty so callers can add
            // to it without a null check.
            MappedDimension = mappedDimension;
            SplittedDimensions = new List<Dimension>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimAndLine"/> class.
        /// </summary>
        /// <param name="splittedDimensions">Размеры без линии привязки</param>
        /// <param name="mappedDimension">Размер с линией привязки</param>
        public DimAndLine(List<Dimension> splittedDimensions, MappedDimension mappedDimension)
        {
            // The given list is kept as it is, not copied, so later changes made by the caller
            // show up here.
            MappedDimension = mappedDimension;
            SplittedDimensions = splittedDimensions;
        }

        /// <summary>
        /// Gets разделенные размеры
        /// </summary>
        public List<Dimension> SplittedDimensions { get; }

        /// <summary>
        /// Gets отображаемый размер
        /// </summary>
        public MappedDimension MappedDimension { get; }
    }
}
