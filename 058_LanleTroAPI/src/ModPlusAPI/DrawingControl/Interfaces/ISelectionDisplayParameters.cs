using System.Windows.Media;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Параметры отображения выделенной геометрии и геометрии под курсором
    /// </summary>
    public interface ISelectionDisplayParameters
    {
        /// <summary>
        /// Цвет грани выделенной геометрии
        /// </summary>
        Color SelectedGeometryBorderColor { get; }

        /// <summary>
        /// Толщина грани выделенной геометрии
        /// </summary>
        double SelectedGeometryBorderThickness { get; }

        /// <summary>
        /// Цвет грани геометрии под курсором мыши
        /// </summary>
        Color MouseHoverGeometryBorderColor { get; }

        /// <summary>
        /// Толщина грани геометрии под курсором мыши
        /// </summary>
        double MouseHoverGeometryBorderThickness { get; }

        /// <summary>
        /// Расстояние (в пикселах), на котором геометрия считается находящейся под курсором
        /// </summary>
        double MouseHoverDistance { get; }
    }
}
