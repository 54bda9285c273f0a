using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;
using elveRa.Enums;

namespace elveRa.Models.States
{
    /// <summary>
    /// Конфигурация для определенной категории для размеров
    /// </summary>
    public class DimensionCategoryConfigurationState : CategoryConfigurationState, ICloneable<DimensionCategoryConfigurationState>
    {
        /// <summary>
        /// Default offsets of 16 apply to both dimension directions until the user changes them.
        /// </summary>
        public DimensionCategoryConfigurationState()
        {
            VerticalOffset = 16;
            HorizontalOffset = 16;
        }

        /// <summary>
        /// Создавать ли горизонтальный размер для выбранных элементов
        /// (длина от грани до грани)
        /// </summary>
        public bool CreateHorizontalDimension { get; set; }

        /// <summary>
        /// Вертикальное положение горизонтального размера
        /// </summary>
        public VerticalPosition VerticalPosition { get; set; }

        /// <summary>
        /// Смещение горизонтального размера от точки вставки или конца объекта
        /// </summary>
        public int VerticalOffset { get; set; }

        /// <summary>
        /// Создавать ли вертикальный размер для выбранных элементов
        /// (длина от грани до грани)
        /// </summary>
        public bool CreateVerticalDimension { get; set; }

        /// <summary>
        /// Горизонтальное положение вертикального размера
        /// </summary>
        public HorizontalPosition HorizontalPosition { get; set; }

        /// <summary>
        /// Смещение вертикального размера от точки вставки или конца объекта
        /// </summary>
        public int HorizontalOffset { get; set; }

        /// <summary>
        /// Выполнять привязку размера к центру объектов
        /// </summary>
        public bool ByGeometryCenter { get; set; }

        /// <summary>
        /// Выполнять привязку размерных линий к осям
        /// </summary>
        public bool BindToGrids { get; set; }

        /// <summary>
        /// Выполнять привязку размерных линий к уровням
        /// </summary>
        public bool BindToLevels { get; set; }

        /// <summary>
        /// Способ разработки арматуры
        /// </summary>
        public RebarDimensioningMode RebarDimensioningMode { get; set; }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/> для мультивыноски
        /// </summary>
        public string SelectedMultiAnnotationType { get; set; }

        /// <summary>
        /// Смещение мультивыноски
        /// </summary>
        public int MultiAnnotationTagOffset { get; set; }

        /// <summary>
        /// Использовать выражения равенства в полке
        /// </summary>
        public bool UseEqualityFormula { get; set; }

        /// <summary>
        /// Copied by Clone like every other field; a new property must be added to Clone too or it
        /// is lost when a preset is copied.
        /// </summary>
        public bool Axial { get; set; }

        public bool Overall { get; set; }

        /// <summary>
        /// Builds a new instance field by field, so it has no shared references except the
        /// immutable type-name strings.
        /// </summary>
        public DimensionCategoryConfigurationState Clone()
        {
            // OffsetFrom here is the per-category value, which can differ from the parent state's
            // OffsetFrom, for example ByMainConfiguration.
            return new DimensionCategoryConfigurationState
            {
                BindToGrids = BindToGrids,
                ByGeometryCenter = ByGeometryCenter,
                BindToLevels = BindToLevels,
                CreateHorizontalDimension = CreateHorizontalDimension,
                CreateVerticalDimension = CreateVerticalDimension,
                HorizontalOffset = HorizontalOffset,
                VerticalOffset = VerticalOffset,
                HorizontalPosition = HorizontalPosition,
                VerticalPosition = VerticalPosition,
                SelectedElementType = SelectedElementType,
                OffsetFrom = OffsetFrom,
                CategorySpecifiedState = CategorySpecifiedState,
                IsSelected = IsSelected,
                RevitBuiltInCategory = RevitBuiltInCategory,
                RebarDimensioningMode = RebarDimensioningMode,
                SelectedMultiAnnotationType = SelectedMultiAnnotationType,
                MultiAnnotationTagOffset = MultiAnnotationTagOffset,
                UseEqualityFormula = UseEqualityFormula,
                Axial = Axial,
                Overall = Overall
            };
        }
    }
}
