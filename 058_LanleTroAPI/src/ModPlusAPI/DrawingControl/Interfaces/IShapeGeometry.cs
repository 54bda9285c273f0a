using System.Windows.Media;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Геометрия, рисуемая контуром
    /// </summary>
    public interface IShapeGeometry : IGeometry
    {
        /// <summary>
        /// Цвет контура
        /// </summary>
        Color BorderColor { get; set; }

        /// <summary>
        /// Толщина контура
        /// </summary>
        double BorderThickness { get; set; }

        /// <summary>
        /// Штрихи и промежутки пунктира контура (null - сплошная линия)
        /// </summary>
        DoubleCollection StrokeDashArray { get; set; }
    }
}
