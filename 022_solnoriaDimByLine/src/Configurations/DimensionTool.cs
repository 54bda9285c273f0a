// The nanoCAD add-in (solnoriaDimByLine) and the AutoCAD one (mpDimByLine) build this file, the namespace chosen by
// the symbol NANOCAD.
#if NANOCAD
namespace solnoriaDimByLine.Configurations
#else
namespace mpDimByLine.Configurations
#endif
{
    /// <summary>
    /// Чем проводится линия, по пересечениям с которой проставляются размеры
    /// </summary>
    public enum DimensionTool
    {
        /// <summary>
        /// Прямая: линейные размеры между соседними пересечениями
        /// </summary>
        Line,

        /// <summary>
        /// Дуга: дуговые размеры между соседними пересечениями
        /// </summary>
        Arc
    }
}
