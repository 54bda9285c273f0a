// The nanoCAD add-in (solnoriaDimByLine) and the AutoCAD one (mpDimByLine) build this file, the namespace chosen by
// the symbol NANOCAD.
#if NANOCAD
namespace solnoriaDimByLine.Configurations
#else
namespace mpDimByLine.Configurations
#endif
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Models;
    using models;
    using Utils;

    /// <summary>
    /// Конфигурация простановки размеров по линии: инструмент, размеры и фильтры объектов
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        private DimensionTool _dimensionTool;
        private double _dimensionLineOffset = Constants.DefaultDimensionLineOffset;
        private bool _groupDimensions;
        private bool _choseDimensionsDirectionManually;
        private bool _showPreviewDimensions = true;
        private bool _blockIntersectOnlyWithOuterEntities;
        private bool _useLayerFilters;
        private bool _useEntityTypeFilters;
        private bool _useColorFilters;
        private FilterItem _selectedDimStyle = new FilterItem();

        /// <summary>Инструмент: прямая или дуга</summary>
        public DimensionTool DimensionTool
        {
            get => _dimensionTool;
            set => Set(ref _dimensionTool, value);
        }

        /// <summary>Смещение размерной линии от измеряемых точек</summary>
        public double DimensionLineOffset
        {
            get => _dimensionLineOffset;
            set => Set(ref _dimensionLineOffset, value);
        }

        /// <summary>Объединять подряд идущие равные размеры в один ("3x100")</summary>
        public bool GroupDimensions
        {
            get => _groupDimensions;
            set => Set(ref _groupDimensions, value);
        }

        /// <summary>Указывать сторону размерной линии после каждой линии</summary>
        public bool ChoseDimensionsDirectionManually
        {
            get => _choseDimensionsDirectionManually;
            set => Set(ref _choseDimensionsDirectionManually, value);
        }

        /// <summary>Показывать размеры во время указания линии</summary>
        public bool ShowPreviewDimensions
        {
            get => _showPreviewDimensions;
            set => Set(ref _showPreviewDimensions, value);
        }

        /// <summary>С блоками - только крайние пересечения (вход в блок и выход из него)</summary>
        public bool BlockIntersectOnlyWithOuterEntities
        {
            get => _blockIntersectOnlyWithOuterEntities;
            set => Set(ref _blockIntersectOnlyWithOuterEntities, value);
        }

        /// <summary>Учитывать фильтр по слоям</summary>
        public bool UseLayerFilters
        {
            get => _useLayerFilters;
            set => Set(ref _useLayerFilters, value);
        }

        /// <summary>Учитывать фильтр по типам объектов</summary>
        public bool UseEntityTypeFilters
        {
            get => _useEntityTypeFilters;
            set => Set(ref _useEntityTypeFilters, value);
        }

        /// <summary>Учитывать фильтр по цветам</summary>
        public bool UseColorFilters
        {
            get => _useColorFilters;
            set => Set(ref _useColorFilters, value);
        }

        /// <summary>Размерные стили (документа и сохраненные)</summary>
        public ObservableCollection<FilterItem> DimStyles { get; set; } = new ObservableCollection<FilterItem>();

        /// <summary>
        /// Выбранный размерный стиль. После загрузки из документа - элемент списка <see cref="DimStyles"/> с тем же именем
        /// </summary>
        public FilterItem SelectedDimStyle
        {
            get => _selectedDimStyle;
            set => Set(ref _selectedDimStyle, value);
        }

        /// <summary>Фильтр по слоям</summary>
        public ObservableCollection<FilterItem> LayerFilters { get; set; } = new ObservableCollection<FilterItem>();

        /// <summary>Фильтр по типам объектов</summary>
        public ObservableCollection<FilterItem> EntityTypeFilters { get; set; } = new ObservableCollection<FilterItem>();

        /// <summary>Фильтр по цветам</summary>
        public ObservableCollection<ColorFilterItem> ColorFilters { get; set; } = new ObservableCollection<ColorFilterItem>();

        /// <summary>
        /// Заполняет списки из текущего документа: недостающие стили, слои, типы и цвета добавляются, найденные
        /// отмечаются как есть в документе, а сохраненные, которых в документе нет, остаются с этой отметкой снятой
        /// (несохраненные удаляются). Выбранным становится стиль с прежним именем, а если его нет в документе - первый
        /// стиль документа (как у <see cref="DimUtils.GetDimStyleId"/>)
        /// </summary>
        public void LoadFromDocument()
        {
            Merge(DimStyles, DimUtils.GetDimStyleNamesFromDocument().Select(n => new FilterItem(n)));
            Merge(LayerFilters, LayerUtils.GetLayersFromDocument().Select(n => new FilterItem(n)));
            Merge(EntityTypeFilters, Constants.Types.Values.Select(n => new FilterItem(n)));
            Merge(ColorFilters, ColorUtils.GetColorsFromDocument().Select(c => new ColorFilterItem(c)));

            SelectedDimStyle = DimStyles.FirstOrDefault(s => s.Name == SelectedDimStyle?.Name && s.ExistsInCurrentDocument) ??
                               DimStyles.FirstOrDefault(s => s.ExistsInCurrentDocument) ??
                               SelectedDimStyle;
        }

        /// <inheritdoc />
        public Configuration Clone()
        {
            var clone = new Configuration
            {
                Name = Name,
                Description = Description,
                DimensionTool = DimensionTool,
                DimensionLineOffset = DimensionLineOffset,
                GroupDimensions = GroupDimensions,
                ChoseDimensionsDirectionManually = ChoseDimensionsDirectionManually,
                ShowPreviewDimensions = ShowPreviewDimensions,
                BlockIntersectOnlyWithOuterEntities = BlockIntersectOnlyWithOuterEntities,
                UseLayerFilters = UseLayerFilters,
                UseEntityTypeFilters = UseEntityTypeFilters,
                UseColorFilters = UseColorFilters,
                DimStyles = new ObservableCollection<FilterItem>(DimStyles.Select(i => i.Clone())),
                LayerFilters = new ObservableCollection<FilterItem>(LayerFilters.Select(i => i.Clone())),
                EntityTypeFilters = new ObservableCollection<FilterItem>(EntityTypeFilters.Select(i => i.Clone())),
                ColorFilters = new ObservableCollection<ColorFilterItem>(ColorFilters.Select(i => (ColorFilterItem)i.Clone()))
            };
            clone.SelectedDimStyle = clone.DimStyles.FirstOrDefault(s => s.Name == SelectedDimStyle?.Name) ?? SelectedDimStyle?.Clone();
            return clone;
        }

        private static void Merge<T>(ObservableCollection<T> items, IEnumerable<T> fromDocument)
            where T : FilterItem
        {
            var names = new HashSet<string>();
            foreach (var documentItem in fromDocument)
            {
                names.Add(documentItem.Name);
                var item = items.FirstOrDefault(i => i.Name == documentItem.Name);
                if (item == null)
                    items.Add(documentItem);
                else
                    item.ExistsInCurrentDocument = true;
            }

            foreach (var item in items.Where(i => !names.Contains(i.Name)).ToList())
            {
                if (item.IsSaved)
                    item.ExistsInCurrentDocument = false;
                else
                    items.Remove(item);
            }
        }

        private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
