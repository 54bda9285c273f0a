using System.Collections.Generic;
using mprInteriorPlanDimensions.Enums;
using mprInteriorPlanDimensions.Models.Wrappers;
using mprInteriorPlanDimensions.SelectionFilters;

// ReSharper disable ExplicitCallerInfoArgument
// ReSharper disable RedundantArgumentDefaultValue

namespace mprInteriorPlanDimensions.Configurations
{
    /// <summary>
    /// Пользовательская конфигурация для размеров по стенам
    /// </summary>
    public class WallsConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Пользовательская конфигурация для размеров по стенам
        /// </summary>
        /// <param name="availableDimensionTypes">Допустимые типы размеров</param>
        /// <param name="viewRange">Контекст выбора диапазона отображения</param>
        /// <param name="wallsSelectorContext">Контекст выбора элемента "Стены"</param>
        /// <param name="gridSelectorContext">Контекст выбора элемента "Оси"</param>
        public WallsConfiguration(
            List<DimensionTypeWrapper> availableDimensionTypes,
            ViewRangeWrapper viewRange,
            ElementSelectorContext wallsSelectorContext,
            ElementSelectorContext gridSelectorContext)
            : base(
                availableDimensionTypes, 
                gridSelectorContext)
        {
            // ViewRange must be set before UseViewRange's setter runs, because that setter reads
            // ViewRange.TotalHeight.
            ViewRange = viewRange;
            WallsSelectorContext = wallsSelectorContext;
            // The opening flag is always false for walls. The height limit applies only when
            // UseViewRange is stored as true, with TotalHeight taken from the view range.
            WallsSelectorContext.SetSelectionFilter(
                new FloorWallsSelectionFilter(false, UseViewRange, viewRange.TotalHeight));
        }

        /// <summary>
        /// Выдавать поперечные размеры наружных стен
        /// </summary>
        public bool WallsTransverseDimension
        {
            get => UserConfigFileUtils.GetValue(true);

            set
            {
                UserConfigFileUtils.SetValue(value);
                // The dependent computed properties do not raise their own notifications, so every
                // input that feeds them must announce them too.
                OnPropertyChanged(nameof(WallsTransverseDimension));
                // This has to be raised here because IsTransverseTypeOneOrLongitudinalActive reads
                // WallsTransverseDimension.
                OnPropertyChanged(nameof(IsTransverseTypeOneOrLongitudinalActive));
                // HasAnyWallsDimension depends on this flag, so its change is raised here as well.
                OnPropertyChanged(nameof(HasAnyWallsDimension));
            }
        }

        /// <summary>
        /// Тип поперечных размеров наружных стен
        /// </summary>
        public int WallsTransverseDimensionType
        {
            // The stored value defaults to 0. Only the value 1 affects
            // IsTransverseTypeOneOrLongitudinalActive.
            get => UserConfigFileUtils.GetValue(0);

            set
            {
                UserConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(WallsTransverseDimensionType));
                // HasAnyWallsDimension does not read the type, so it is not raised here.
                OnPropertyChanged(nameof(IsTransverseTypeOneOrLongitudinalActive));
            }
        }

        /// <summary>
        /// Привязывать размеры к осям
        /// </summary>
        public bool WallsTransverseBindToGrid
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Размещать размер на центральной оси, когда с торца стены нет осей
        /// </summary>
        public bool PlaceDimensionAtCenterWhenNoFreeEnd
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Тип поперечных размеров 1 или продольные размеры активны
        /// </summary>
        public bool IsTransverseTypeOneOrLongitudinalActive => 
            WallsTransverseDimensionType == 1 && WallsTransverseDimension || WallsLongitudinalDimension;

        /// <summary>
        /// Выдавать продольные размеры наружных стен
        /// </summary>
        public bool WallsLongitudinalDimension
        {
            get => UserConfigFileUtils.GetValue(true);

            set
            {
                UserConfigFileUtils.SetValue(value);
                // The longitudinal flag feeds both computed properties, so both are announced
                // here.
                OnPropertyChanged(nameof(WallsLongitudinalDimension));
                OnPropertyChanged(nameof(IsTransverseTypeOneOrLongitudinalActive));
                OnPropertyChanged(nameof(HasAnyWallsDimension));
            }
        }

        /// <summary>
        /// Привязывать продольные размеры к осям
        /// </summary>
        public bool WallsLongitudinalDimensionsBindToGrid
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Учитывать внутренние грани наружных стен
        /// </summary>
        public bool WallsProcessMiddleFaces
        {
            get => UserConfigFileUtils.GetValue(true);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Отступ первого размера
        /// </summary>
        public int WallsOffset
        {
            get => UserConfigFileUtils.GetValue(8);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение горизонтальных размерных выносных линий
        /// </summary>
        public HorizontalDimensionsPosition WallsHorizontalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(HorizontalDimensionsPosition.Bottom);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Расположение вертикальных размерных выносных линий
        /// </summary>
        public VerticalDimensionsPosition WallsVerticalDimensionsPosition
        {
            get => UserConfigFileUtils.GetValue(VerticalDimensionsPosition.Left);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Использовать контекст высоты при выборе наружной стены
        /// </summary>
        public bool UseViewRange
        {
            // The default is false, so the view height does not restrict wall picking until the
            // user turns it on.
            get => UserConfigFileUtils.GetValue(false);

            set
            {
                // The value is saved before the filter is rebuilt. The filter is given value
                // directly instead of reading it back through the getter.
                UserConfigFileUtils.SetValue(value);
                // The filter is replaced so that the height limit follows the choice, with the
                // opening flag kept false. No property change is raised for UseViewRange.
                WallsSelectorContext.SetSelectionFilter(
                    new FloorWallsSelectionFilter(false, value, ViewRange.TotalHeight));
            }
        }

        /// <summary>
        /// Учитывать только не целочисленные толщины
        /// </summary>
        public bool UseOnlyNonInteger
        {
            get => UserConfigFileUtils.GetValue(false);

            set => UserConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Контекст выбора диапазона отображения
        /// </summary>
        public ViewRangeWrapper ViewRange { get; }

        /// <summary>
        /// Контекст выбора элемента "Стены"
        /// </summary>
        public ElementSelectorContext WallsSelectorContext { get; }

        /// <summary>
        /// Хотя бы одно условие размеров от стен
        /// </summary>
        public bool HasAnyWallsDimension => WallsTransverseDimension || WallsLongitudinalDimension;
    }
}
