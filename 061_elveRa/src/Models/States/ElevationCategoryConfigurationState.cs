using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;
using elveRa.Enums;

namespace elveRa.Models.States
{
    /// <summary>
    /// Конфигурация для определенной категории для отметок
    /// </summary>
    public class ElevationCategoryConfigurationState : CategoryConfigurationState, ICloneable<ElevationCategoryConfigurationState>
    {
        /// <summary>
        /// Elevation markers default to a horizontal offset of 24, larger than the dimension
        /// default of 16.
        /// </summary>
        public ElevationCategoryConfigurationState()
        {
            HorizontalOffset = 24;
        }

        /// <summary>
        /// Горизонтальное положение отметок
        /// </summary>
        public HorizontalPosition HorizontalPosition { get; set; }

        /// <summary>
        /// Смещение точки вставки отметки от точки отсчета
        /// </summary>
        public int HorizontalOffset { get; set; }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/> для выноски испоьзуемой в отметке
        /// </summary>
        public string SecondarySelectedElementType { get; set; }

        /// <summary>
        /// Нужно ли переопределить минимальное вертикальное расстояние отметок (для отметки линии/трубы)
        /// </summary>
        public bool IsCatOverridesMinVerticalDistance { get; set; }

        /// <summary>
        /// Минимальное вертикальное расстояние отметок
        /// </summary>
        public int MinVerticalDistance { get; set; }

        /// <summary>
        /// Можно ли использовать другой тип выпоски для нижних граней
        /// </summary>
        public bool IsDiffTypeForBottomFace { get; set; }

        /// <summary>
        /// Позиция выноски
        /// </summary>
        public SpotDimPosition SpotDimPosition { get; set; }

        /// <summary>
        /// Copied by Clone; any new property must be added to Clone as well.
        /// </summary>
        public bool Axial { get; set; }

        public bool Overall { get; set; }

        /// <summary>
        /// MinVerticalDistance is copied but only takes effect when
        /// IsCatOverridesMinVerticalDistance is set; otherwise the parent state's value governs.
        /// </summary>
        public ElevationCategoryConfigurationState Clone()
        {
            return new ElevationCategoryConfigurationState
            {
                HorizontalOffset = HorizontalOffset,
                HorizontalPosition = HorizontalPosition,
                OffsetFrom = OffsetFrom,
                CategorySpecifiedState = CategorySpecifiedState,
                IsSelected = IsSelected,
                RevitBuiltInCategory = RevitBuiltInCategory,
                SelectedElementType = SelectedElementType,
                SecondarySelectedElementType = SecondarySelectedElementType,
                IsDiffTypeForBottomFace = IsDiffTypeForBottomFace,
                SpotDimPosition = SpotDimPosition,
                IsCatOverridesMinVerticalDistance = IsCatOverridesMinVerticalDistance,
                MinVerticalDistance = MinVerticalDistance,
                Axial = Axial,
                Overall = Overall
            };
        }
    }
}
