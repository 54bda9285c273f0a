using System.Windows.Media;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Controls
{
    /// <summary>
    /// Visual одной геометрии документа: рисует ее и по нему находится геометрия при щелчке мышью
    /// </summary>
    public class GeometryVisualWrapper : DrawingVisual
    {
        /// <summary>
        /// Визуальный элемент геометрии
        /// </summary>
        /// <param name="owner">Основной контрол</param>
        /// <param name="geometry">Геометрия</param>
        public GeometryVisualWrapper(DrawingControl owner, IGeometry geometry)
        {
            Owner = owner;
            Geometry = geometry;
        }

        /// <summary>
        /// Основной контрол
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Геометрия
        /// </summary>
        public IGeometry Geometry { get; }

        /// <summary>
        /// Рисование
        /// </summary>
        public void Draw()
        {
            using (var dc = RenderOpen())
            {
                // The owner control gives both the coordinate system and the selection display
                // parameters.
                Geometry?.Draw(Owner, Owner, dc);
            }
        }
    }
}
