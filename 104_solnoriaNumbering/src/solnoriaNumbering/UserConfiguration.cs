using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Teigha.Colors;
using Teigha.DatabaseServices;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using solnoriaNumbering.Comparers;
using solnoriaNumbering.Enum;
using solnoriaNumbering.Helpers;
using solnoriaNumbering.Model;

namespace solnoriaNumbering;

/// <summary>
/// Settings for one named numbering configuration; setters raise change notices for every derived
/// property the window binds to, so a new dependent property must be added to each setter that
/// feeds it.
/// </summary>
public class UserConfiguration : ObservableObject, ICloneable<UserConfiguration>
{
    #region Изменяемые свойства

    private SearchMethod _searchMethod;
    private SortMethod _sortMethod;
    private NumberingMethod _numberingMethod;
    private ReplacementMethod _replacementMethod;
    private BlockAttributePositionMethod _blockAttributePositionMethod;
    private bool _isLeadingZerosNeeded;
    private bool _isMinMaxNeeded;
    private bool _isTailingZeroSupressionNeeded;
    private bool _colorFilterNeeded;
    private bool _layerFilterNeeded;
    private bool _isReverseSorting;
    private bool _layoutFilterNeeded;
    private bool _blockAttributeFilterNeeded;

    /// <summary>
    /// None means no alphabet is forced; any other value overrides the numbering method the start
    /// value implies.
    /// </summary>
    private NumberingMethod _forcedNumberingMethod = NumberingMethod.None;
    private string _startValue = "1";
    private string _configurationName = "Конфигурация";
    private int _leadingZerosRank = 2;
    private double _step = 1;
    private double _filterDistance = 1;
    private double _minValue = 1;
    private double _maxValue = 10;
    private string _prefix = string.Empty;
    private string _suffix = string.Empty;
    private string _alphabetString = string.Empty;

    // Типы обрабатываемых объектов по умолчанию - в качестве основных объектов надписей - DBText
    private bool _isDbTextAlloved = true;
    private bool _isMTextAlloved = true;
    private bool _isBlockAttributeAlloved = true;
    private bool _isDimensionAlloved = true;
    private bool _isMLeaderAlloved = true;

    #endregion

    #region Не привязанные непосредственно к интерфейсу поля

    /// <summary>
    /// The filter lists are left out of XML serialization; they are rebuilt from the drawing and
    /// FilterStorage by SetFilterData.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public List<ColorData> ColorData { get; set; } = new();
    [System.Xml.Serialization.XmlIgnore]
    public List<LayerData> LayerData { get; set; } = new();
    [System.Xml.Serialization.XmlIgnore]
    public List<LayoutData> LayoutData { get; set; } = new();
    [System.Xml.Serialization.XmlIgnore]
    public List<BlockData> BlockData { get; set; } = new();

    #endregion

    #region Привязанные к интерфейсу поля
    
    /// <summary>
    /// Метод поиска объектов для нумерации
    /// </summary>
    public SearchMethod SearchMethod
    {
        get => _searchMethod;
        set
        {
            // Changing the search method changes range filtering, table mode, start-value
            // availability and layout-filter availability, so all of them are re-announced here.
            _searchMethod = value;
            OnPropertyChanged();
            // Связанные с ним параметры
            // Доступность интервального фильтра 
            OnPropertyChanged(nameof(IsRangeBasedFiltering));
            // Доступность стартового значения с учётом метода поиска табличных найденных объектов
            OnPropertyChanged(nameof(IsTableMode));
            // Доступность стартового значения для метода табличного поиска
            OnPropertyChanged(nameof(IsNonStandartMethod));
            // Доступность загузки конфигурации для метода поиска в чертеже и в пространстве модели
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
            // Доступность фильтра по листам компоновки - только для всего чертежа (в плане пространства может вызвать потери отношения к объектам)
            OnPropertyChanged(nameof(IsLayoutFilterAllowed));
        }
    }

    /// <summary>
    /// Метод сортировки найденных объектов
    /// </summary>
    public SortMethod SortMethod
    {
        get => _sortMethod;
        set
        {
            _sortMethod = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Метод вывода номера в атрибут
    /// </summary>
    public BlockAttributePositionMethod BlockAttributePositionMethod
    {
        get => _blockAttributePositionMethod;
        set
        {
            _blockAttributePositionMethod = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Метод нумерации (кроме проверки кориллицы)
    /// </summary>
    public NumberingMethod NumberingMethod
    {
        get
        {
            // A forced alphabet wins over the method found from StartValue, so reading
            // NumberingMethod can differ from what was last assigned.
            if (ForcedNumberingMethod != NumberingMethod.None)
            {
                return _forcedNumberingMethod;
            }

            return _numberingMethod;
        }

        set
        {
            // Setting Number clears the forced alphabet, so plain numbering can never stay hidden
            // behind an earlier forced choice.
            _numberingMethod = value;
            if (value == NumberingMethod.Number)
            {
                ForcedNumberingMethod = NumberingMethod.None;
                OnPropertyChanged(nameof(ForcedNumberingMethod));
                OnPropertyChanged(nameof(ForcedLanguageLocalization));
            }

            // Доступность строкового начального номера
            OnPropertyChanged();
            // Доступность ввода произвольного алфавита
            OnPropertyChanged(nameof(IsNumberMode));
            OnPropertyChanged(nameof(IsValidStartValue));
            OnPropertyChanged(nameof(IsCustomAlphabetMode));
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
            // Локализация формы
            if (value != NumberingMethod.None)
            {
                // Localization is refreshed only for a real method; None keeps the previous form
                // language.
                OnPropertyChanged(nameof(ForcedLanguageLocalization));
            }
        }
    }

    /// <summary>
    /// Выбор типа нумерации алфавита (без числовой нумерации)
    /// </summary>
    public NumberingMethod ForcedNumberingMethod
    {
        get => _forcedNumberingMethod;
        set
        {
            // Because NumberingMethod reads this field, NumberingMethod and every property based
            // on it are re-announced too.
            _forcedNumberingMethod = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsNumberMode));
            // Доступность ввода произвольного алфавита
            OnPropertyChanged(nameof(IsCustomAlphabetMode));
            OnPropertyChanged(nameof(NumberingMethod));
            // Обработка некорректного алфавита
            OnPropertyChanged(nameof(IsValidStartValue));
            // Локализация формы
            OnPropertyChanged(nameof(ForcedLanguageLocalization));
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Метод замены в значениях
    /// </summary>
    public ReplacementMethod ReplacementMethod
    {
        get => _replacementMethod;
        set
        {
            _replacementMethod = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }
    /// <summary>
    /// Метод нумерации табличных значений
    /// </summary>
    public TableNumerationMethod TableNumerationMethod { get; set; }

    /// <summary>
    /// Использовать нумерацию
    /// </summary>
    public bool IsNumberMode =>
        NumberingMethod == NumberingMethod.Number ||
        NumberingMethod == NumberingMethod.None && ForcedNumberingMethod == NumberingMethod.None;

    /// <summary>
    /// Использован алфавит кастомного типа
    /// </summary>
    public bool IsCustomAlphabetMode => NumberingMethod == NumberingMethod.AlphabetCustom;

    /// <summary>
    /// Доступен ли интервальный фильтр
    /// </summary>
    public bool IsRangeBasedFiltering
    {
        get
        {
            // Only the two search methods by distance use the interval filter (FilterDistance).
            switch (SearchMethod)
            {
                case SearchMethod.ByDistanceFromPoint:
                case SearchMethod.ByClosestPointToCurveDistance:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Выбран ли новый метод нумерации таблиц
    /// </summary>
    public bool IsTableMode => SearchMethod == SearchMethod.TableSearch;
    
    /// <summary>
    /// Выбран ли метод поиска указанием пользователя или табличный поиск
    /// </summary>
    public bool IsNonStandartMethod =>
        SearchMethod == SearchMethod.ByUserPick ||
        SearchMethod == SearchMethod.TableSearch;

    /// <summary>
    /// Корректно ли заполнено поле "Начальный номер"
    /// </summary>
    public bool IsValidStartValue
    {
        get
        {
            // Ничего не выбрано
            bool b1 = NumberingMethod != NumberingMethod.None;

            // Был выбран алфавит, который не совпадает с проверенным AlphabetHelper
            bool b2 = ForcedNumberingMethod != NumberingMethod.None &&
                      ForcedNumberingMethod != NumberingMethod.AlphabetCustom;
            // Compares the raw fields, not the properties: with a forced alphabet the start value
            // counts as valid only if its detected alphabet is the same one.
            bool b21 = _numberingMethod == _forcedNumberingMethod;

            // A custom alphabet needs every character of StartValue to be in AlphabetString; an
            // empty AlphabetString leaves nothing to build the value from.
            bool b3 = IsCustomAlphabetMode;
            bool b32 = AlphabetHelper.IsStringCreateableByAlphabet(StartValue, GetCustomAlphabet());

            // With a built-in forced alphabet only b21 matters; otherwise a method must be set
            // and, in custom mode, the start value must be buildable.
            bool valid = b2 ? b21 : (!b3 || b32) && b1;
            return valid;
        }
    }

    /// <summary>
    /// Table mode counts as a selection even when every object type is cleared.
    /// </summary>
    public bool IsAnyObjectTypeSelected => IsDBTextAlloved || IsMTextAlloved || IsBlockAttributeAlloved || IsDimensionAlloved || IsMLeaderAlloved || IsTableMode;

    public bool IsLowerCase
    {
        get
        {
            // Case is judged by the first character only; an empty or blank start value counts as
            // upper case.
            if (!string.IsNullOrWhiteSpace(StartValue)) return char.IsLower(StartValue[0]);

            return false;
        }
    }

    /// <summary>
    /// The layout filter is offered only when searching the whole drawing; LayoutFilterNeeded may
    /// stay true but has no effect otherwise.
    /// </summary>
    public bool IsLayoutFilterAllowed => SearchMethod is SearchMethod.All;
    public bool IsLayoutFilterEnabled => IsLayoutFilterAllowed && LayoutFilterNeeded;

    /// <summary>
    /// Допустимо ли использование объектов DBText при поиске и нумерации, а так же при использовании всех объектов в чертеже
    /// </summary>
    public bool IsDBTextAlloved
    {
        get => _isDbTextAlloved;
        set
        {
            _isDbTextAlloved = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
        }
    }

    /// <summary>
    /// Допустимо ли использование объектов MText при поиске и нумерации, а так же при использовании всех объектов в чертеже
    /// </summary>
    public bool IsMTextAlloved
    {
        get => _isMTextAlloved;
        set
        {
            _isMTextAlloved = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
        }
    }

    /// <summary>
    /// Допустимо ли использование блочного множественного выбора при поиске и нумерации, а так же при использовании всех объектов в чертеже
    /// </summary>
    public bool IsBlockAttributeAlloved
    {
        get => _isBlockAttributeAlloved;
        set
        {
            _isBlockAttributeAlloved = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
        }
    }

    /// <summary>
    /// Допустимо ли использование всех видов размеров при поиске и нумерации.
    /// Кроме случук при использовании всех объектов в чертеже
    /// </summary>
    public bool IsDimensionAlloved
    {
        get => _isDimensionAlloved;
        set
        {
            _isDimensionAlloved = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
        }
    }

    /// <summary>
    /// Допустимо ли использование объектов выноски при поиске и нумерации.
    /// Кроме случук при использовании всех объектов в чертеже
    /// </summary>
    public bool IsMLeaderAlloved
    {
        get => _isMLeaderAlloved;
        set
        {
            _isMLeaderAlloved = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
        }
    }

    /// <summary>
    /// Необходимо ли использование фильтрации по слоям
    /// </summary>
    public bool LayerFilterNeeded
    {
        get => _layerFilterNeeded;
        set
        {
            _layerFilterNeeded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Необходимо ли использование фильтрации по цветам слоя или объекта
    /// </summary>
    public bool ColorFilterNeeded
    {
        get => _colorFilterNeeded;
        set
        {
            _colorFilterNeeded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Необходимо ли использование фильтрации по листам 
    /// </summary>
    public bool LayoutFilterNeeded
    {
        get => _layoutFilterNeeded;
        set
        {
            _layoutFilterNeeded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Необходимость использования фильтрации по атрибутам блоков
    /// </summary>
    public bool BlockAttributeFilterNeeded
    {
        get => _blockAttributeFilterNeeded;
        set
        {
            _blockAttributeFilterNeeded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Обратная сортировка
    /// </summary>
    public bool IsReverseSorting
    {
        get => _isReverseSorting;
        set
        {
            _isReverseSorting = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Необходимо использовать диапазон чисел
    /// </summary>
    public bool IsMinMaxNeeded
    {
        get => _isMinMaxNeeded;
        set
        {
            _isMinMaxNeeded = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Необходимо убирать хвостовые нули для десятичных дробей
    /// </summary>
    public bool IsTailingZeroSupressionNeeded
    {
        get => _isTailingZeroSupressionNeeded;
        set
        {
            _isTailingZeroSupressionNeeded = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Необходимо дополнить целочисленные нулями
    /// </summary>
    public bool IsLeadingZerosNeeded
    {
        get => _isLeadingZerosNeeded;
        set
        {
            _isLeadingZerosNeeded = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Разряд нулей для десятичных дробей
    /// </summary>
    public int LeadingZerosRank
    {
        get => _leadingZerosRank;
        set
        {
            _leadingZerosRank = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Поиск объектов в указанном пространстве
    /// </summary>
    public double FilterDistance
    {
        get => _filterDistance;
        set
        {
            _filterDistance = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Шаг нумерации
    /// </summary>
    public double Step
    {
        get => _step;
        set
        {
            _step = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    public string ConfigurationName
    {
        get => _configurationName;
        set
        {
            // Equal names raise no notice, so a binding validator is not run again for an
            // unchanged name.
            if (value == _configurationName) return;
            _configurationName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Начальный номер
    /// </summary>
    public string StartValue
    {
        get => _startValue;
        set
        {
            _startValue = value;
            // Попробовать определить алфавит по строке
            NumberingMethod = AlphabetHelper.FindAlphabetForString(_startValue);

            OnPropertyChanged();
            OnPropertyChanged(nameof(NumberingMethod));
            OnPropertyChanged(nameof(IsValidStartValue));
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IsNumberMode));
            OnPropertyChanged(nameof(IsCustomAlphabetMode));
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Preview of the first five generated values; it is recomputed on each IteratedString notice,
    /// which is why most setters raise it.
    /// </summary>
    public string IteratedString => NumberingHelper.GetPreviewString(5);

    /// <summary>
    /// Табличный индекс минимального номера
    /// </summary>
    public double MinValue
    {
        get => _minValue;
        set
        {
            _minValue = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Табличный индекс максимального номера
    /// </summary>
    public double MaxValue
    {
        get => _maxValue;
        set
        {
            _maxValue = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Префикс
    /// </summary>
    public string Prefix
    {
        get => _prefix;
        set
        {
            _prefix = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Суффикс
    /// </summary>
    public string Suffix
    {
        get => _suffix;
        set
        {
            _suffix = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
        }
    }

    /// <summary>
    /// Порядок символов в пользовательском алфавите
    /// </summary>
    public string AlphabetString
    {
        get => _alphabetString;
        set
        {
            _alphabetString = value;
            OnPropertyChanged();
            // Обновить отображаемое значение на стартовую позицию
            OnPropertyChanged(nameof(IteratedString));
            OnPropertyChanged(nameof(IsValidStartValue));
        }
    }

    /// <summary>
    /// Follows the effective method, so a forced alphabet sets the form language.
    /// </summary>
    public string ForcedLanguageLocalization => AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod);

    #endregion

    /// <summary>
    /// Типы текстовых объектов, которые необходимо отображать
    /// </summary>
    public List<Type> GetTextObjectTypes(bool ignoreUserSettings = false)
    {
        var result = new List<Type>();
        // Non-short-circuit OR of two bools; ignoreUserSettings true returns every supported type.
        if (IsDBTextAlloved | ignoreUserSettings) result.Add(typeof(DBText));
        if (IsMTextAlloved | ignoreUserSettings) result.Add(typeof(MText));
        if (IsBlockAttributeAlloved | ignoreUserSettings)
        {
            // Block attributes are found through both the block reference and its attribute
            // references.
            result.Add(typeof(BlockReference));
            result.Add(typeof(AttributeReference));
        }

        if (IsDimensionAlloved | ignoreUserSettings) result.AddRange(GetDimensionTypes());
        if (IsMLeaderAlloved | ignoreUserSettings) result.Add(typeof(MLeader));

        return result;
    }

    public List<Type> GetDimensionTypes() => new()
    {
        typeof(RotatedDimension), typeof(AlignedDimension), typeof(Point3AngularDimension),
        typeof(LineAngularDimension2), typeof(ArcDimension), typeof(DiametricDimension),
        typeof(OrdinateDimension), typeof(RadialDimension)
    };

    public List<char> GetCustomAlphabet() => AlphabetString.ToCharArray().ToList();

    /// <summary>
    /// Установка данных для фильтров (слои, цвета и т.д.)
    /// </summary>
    public void SetFilterData()
    {
        // Each list is rebuilt from the current drawing, taking check states from FilterStorage by
        // name; entries no longer in the drawing are dropped.
        SetLayerData();
        SetColorData();
        SetLayoutData();
        SetBlockData();
    }

    private void SetColorData()
    {
        var slf = ColorData;
        var slfInConfig = FilterStorage.ColorData; // Только текст
        var colors = EntityHelper.GetTextObjectsColors();
        // Colors are sorted before building, so the list order does not depend on drawing order.
        colors.Sort(new ColorComparer());
        var result = new List<ColorData>();

        for (var i = 0; i < colors.Count; i++)
        {
            var color = colors[i];
            var colorName = GetColorName(color);
            var colorData = new ColorData(color, colorName, false);
            // Contains and IndexOf use ColorData equality; new colors start unchecked.
            if (slfInConfig.Contains(colorData))
            {
                colorData.IsChecked = slfInConfig[slfInConfig.IndexOf(colorData)].IsChecked;
                result.Add(colorData);
            }
            else
            {
                result.Add(colorData);
            }
        }

        // The list instance is kept and refilled, so references held by bindings stay valid.
        slf.Clear();
        slf.AddRange(result);
    }

    private string GetColorName(Color color)
    {
        if (color.HasColorName)
            return color.ColorName;
        if (!string.IsNullOrWhiteSpace(color.ColorNameForDisplay))
            return color.ColorNameForDisplay;

        // Fallback name built from the index and RGB parts when the color has no name.
        return $"{Language.GetCommonItem("color")} {color.ColorIndex} ({color.Red} {color.Green} {color.Blue})";
    }

    private void SetLayerData()
    {
        var slf = LayerData;
        var slfInConfig = FilterStorage.LayerData; // Только текст
        slf.Clear();
        var layerNames = EntityHelper.GetAllLayerNames();
        foreach (var layerName in layerNames)
        {
            var layerData = new LayerData(layerName, false);
            var d = slfInConfig.FirstOrDefault(l => l.Name == layerName);
            if (d is not null) layerData.IsChecked = d.IsChecked;
            slf.Add(layerData);
        }
    }

    private void SetLayoutData()
    {
        var slf = LayoutData;
        var slfInConfig = FilterStorage.LayoutData; // Только текст
        slf.Clear();
        var layouts = EntityHelper.GetAllLayouts();
        foreach (var layout in layouts)
        {
            // New layouts start checked, unlike layers, colors and blocks, which start unchecked.
            var layoutData = new LayoutData(layout.LayoutName, true);
            var f = slfInConfig.FirstOrDefault(l => l.Name == layout.LayoutName);
            if (f is not null) layoutData.IsChecked = f.IsChecked;
            slf.Add(layoutData);
        }
    }

    private void SetBlockData()
    {
        var slf = BlockData;
        var slfInConfig = FilterStorage.BlockData;
        slf.Clear();
        var blocks = EntityHelper.GetAllBlocksWithAttributes();
        foreach (var block in blocks)
        {
            var blockData = new BlockData(block.Name, false);
            var attributes = EntityHelper.GetValidBlockAttributes(block);
            foreach (var attributeName in attributes)
            {
                var attributeData = new AttributeData(attributeName.Tag, false);
                blockData.Attributes.Add(attributeData);
                // ParentBlock is set after the attribute is created unchecked, so setting the
                // saved state below updates the block's combined state.
                attributeData.ParentBlock = blockData;
                // Saved states match by block name then attribute tag; attributes without a saved
                // entry stay unchecked.
                var bd = slfInConfig.FirstOrDefault(b => b.Name == block.Name);
                if (bd is not null)
                {
                    var attr = bd.Attributes;
                    var savedAttribute = attr.FirstOrDefault(l => l.Name == attributeData.Name);
                    if (savedAttribute is not null) attributeData.IsChecked = savedAttribute.IsChecked;
                }
            }

            slf.Add(blockData);
        }
    }

    public UserConfiguration Clone()
    {
        // Private fields are copied for methods and start value so their setters do not run: going
        // through StartValue would redetect the alphabet and reset the forced method.
        var clone = new UserConfiguration
        {
            _searchMethod = _searchMethod,
            _sortMethod = _sortMethod,
            _numberingMethod = _numberingMethod,
            _forcedNumberingMethod = _forcedNumberingMethod,
            _replacementMethod = _replacementMethod,
            _blockAttributePositionMethod = _blockAttributePositionMethod,
            TableNumerationMethod = TableNumerationMethod,
            _isLeadingZerosNeeded = _isLeadingZerosNeeded,
            _startValue = _startValue,
            _step = _step,
            ConfigurationName = ConfigurationName,
            IsDBTextAlloved = IsDBTextAlloved,
            IsMTextAlloved = IsMTextAlloved,
            IsBlockAttributeAlloved = IsBlockAttributeAlloved,
            IsDimensionAlloved = IsDimensionAlloved,
            IsMLeaderAlloved = IsMLeaderAlloved,
            LayerFilterNeeded = LayerFilterNeeded,
            ColorFilterNeeded = ColorFilterNeeded,
            LayoutFilterNeeded = LayoutFilterNeeded,
            BlockAttributeFilterNeeded = BlockAttributeFilterNeeded,
            IsReverseSorting = IsReverseSorting,
            IsMinMaxNeeded = IsMinMaxNeeded,
            IsTailingZeroSupressionNeeded = IsTailingZeroSupressionNeeded,
            LeadingZerosRank = LeadingZerosRank,
            FilterDistance = FilterDistance,
            MinValue = MinValue,
            MaxValue = MaxValue,
            Prefix = Prefix,
            Suffix = Suffix,
            AlphabetString = AlphabetString,
            ColorData = ColorData.Select(cd => cd.Clone()).ToList(),
            LayerData = LayerData.Select(ld => ld.Clone()).ToList(),
            LayoutData = LayoutData.Select(ld => ld.Clone()).ToList(),
            BlockData = BlockData.Select(ld => ld.Clone()).ToList()
        };
        return clone;
    }
}
