/*
 * Holds the settings of one numbering run: the target parameter, prefix and suffix, the start
 * value and step or a composite mask with per-part rules, and the grouping, sorting and selection
 * options. It also acts as an observable view model. Scalar and array properties are serialized,
 * while ExtParameter objects, elements and UI collections are XML-ignored and are resolved again
 * from stored names by SelectParameters. Chosen elements are remembered by ElementId and document
 * so RefreshElements can rebuild them. A Mask change runs SynchronizeMaskParts, and changes inside
 * parts or sorting items bubble up as NumberParts or SortingParameters notifications.
 */
namespace mprNumbering.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Models;
    using ModPlusAPI.Mvvm;
    using Enums;
    using Services;

    /// <summary>
    /// Нумерация : конфигурация
    /// </summary>
    public class NumberingConfiguration : ModPlusAPI.Models.BaseConfiguration, ICloneable<NumberingConfiguration>
    {
        /// <summary>
        /// Ids of the selected elements in selection order, kept beside Elements so RefreshElements
        /// can look each one up again in the document.
        /// </summary>
        private readonly List<ElementId> _elementIds = new List<ElementId>();
        /// <summary>
        /// Backing store of NumberPart objects; it can hold more entries than the current mask has
        /// parts, so settings of trailing parts survive while the mask is temporarily shorter.
        /// </summary>
        private readonly List<NumberPart> _partsStorage = new List<NumberPart>();
        private string _startValue = "1";
        private double _step = 1;
        private OrderDirection _orderDirection = OrderDirection.Ascending;
        private Alphabet _currentAlphabet;
        private string _mask = "{1}.{1}";
        private ExtParameter _parameter;
        private string _parameterName;
        private ExtParameter _parameterForPrefix;
        private string _prefixParameterName;
        private ExtParameter _parameterForSuffix;
        private string _suffixParameterName;
        private PrefixSuffixSource _prefixSuffixSource;
        private string _prefix;
        private string _prefixParameterDelimiter;
        private string _suffix;
        private string _suffixParameterDelimiter;
        private bool _groupByParameter;
        private ExtParameter _parameterForGrouping;
        private string _parameterForGroupingName;
        private GroupingSource _groupingSource;
        private bool _additionalSorting;
        private InGroupBehaviour _inGroupBehaviour;
        private ElementApplyFilter _elementApplyFilter;

        private LocationOrder _locationOrder;
        private ElementsSelectionType _selectionType;
        private SplineIntersectionMode _splineIntersectionMode;
        private bool _onlyNestedFamilies;
        private NumberingMode _mode;
        private NumberKind _numberKind;
        /// <summary>
        /// Document of the first element passed to SetElements; RefreshElements compares the
        /// incoming document against it.
        /// </summary>
        private Document _elementsDocument;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="NumberingConfiguration"/>.
        /// </summary>
        public NumberingConfiguration()
        {
            // MaskParts must exist before SynchronizeMaskParts runs, because that method fills it
            // from the default mask and the initially empty storage.
            _currentAlphabet = AlphabetUtils.GetInitAlphabet();

            Parameters = new ObservableCollection<ExtParameter>();
            PrefixSuffixParameters = new ObservableCollection<ExtParameter>();
            GroupParameters = new ObservableCollection<ExtParameter>();
            ElementApplyFilter = new ElementApplyFilter();
            Elements = new ObservableCollection<Element>();
            MaskParts = new ObservableCollection<NumberPart>();
            SynchronizeMaskParts();
            SortingItems = new ObservableCollection<SortingParameter>();
            // The handler is attached before deserialization assigns SortingParameters, so items
            // added then also get their PropertyChanged subscription.
            SortingItems.CollectionChanged += SortingItemsOnCollectionChanged;
            // Listening to its own PropertyChanged lets the private handler at the end react to
            // changes of SelectionType and SplineIntersectionMode.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Режим нумерации
        /// </summary>
        public NumberingMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                    return;
                _mode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр заполнения
        /// </summary>
        [XmlIgnore]
        public ExtParameter Parameter
        {
            get => _parameter;
            set
            {
                if (ReferenceEquals(_parameter, value))
                    return;
                _parameter = value;
                // ParameterName is overwritten only for a non-null parameter, so clearing
                // Parameter keeps the stored name for later resolution by SelectParameters.
                if (value != null)
                {
                    OnPropertyChanged(nameof(IsEnabledPrefixAndSuffix));
                    ParameterName = value.Name;
                }

                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNameParameter));
                OnPropertyChanged(nameof(IsEnabledClear));
            }
        }

        /// <summary>
        /// Параметр - параметр имени
        /// </summary>
        public bool IsNameParameter
        {
            // A null Parameter gives false.
            get { return Parameter?.IsNameParameter == true; }
        }

        /// <summary>
        /// Разрешена очистка
        /// </summary>
        public bool IsEnabledClear
        {
            // Property pattern: true only for a non-null parameter that is neither numeric nor the
            // name parameter.
            get { return Parameter is { IsNumeric: false, IsNameParameter: false }; }
        }

        /// <summary>
        /// Имя параметра заполнения
        /// </summary>
        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value)
                    return;
                _parameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Разрешен префикс и суффикс
        /// </summary>
        public bool IsEnabledPrefixAndSuffix
        {
            // Because IsNumeric is compared through a null-conditional, a null Parameter yields
            // null == false, which is false.
            get { return Parameter?.IsNumeric == false; }
        }

        /// <summary>
        /// Параметр для префикса
        /// </summary>
        [XmlIgnore]
        public ExtParameter ParameterForPrefix
        {
            get => _parameterForPrefix;
            set
            {
                if (ReferenceEquals(_parameterForPrefix, value))
                    return;
                _parameterForPrefix = value;
                // As with Parameter, a null assignment leaves PrefixParameterName unchanged so the
                // name can be matched again later.
                if (value != null)
                    PrefixParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для префикса - имя параметра
        /// </summary>
        public string PrefixParameterName
        {
            get => _prefixParameterName;
            set
            {
                if (_prefixParameterName == value)
                    return;
                _prefixParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для суффикса
        /// </summary>
        [XmlIgnore]
        public ExtParameter ParameterForSuffix
        {
            get => _parameterForSuffix;
            set
            {
                if (ReferenceEquals(_parameterForSuffix, value))
                    return;
                _parameterForSuffix = value;
                if (value != null)
                    SuffixParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для суффикса - имя параметра
        /// </summary>
        public string SuffixParameterName
        {
            get => _suffixParameterName;
            set
            {
                if (_suffixParameterName == value)
                    return;
                _suffixParameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Источник данных префикса и суффикса
        /// </summary>
        public PrefixSuffixSource PrefixSuffixSource
        {
            get => _prefixSuffixSource;
            set
            {
                if (_prefixSuffixSource == value)
                    return;
                _prefixSuffixSource = value;
                OnPropertyChanged();
                // Both visibility flags are computed from PrefixSuffixSource, so each needs its
                // own notification here.
                OnPropertyChanged(nameof(IsVisibleStringPrefixSuffix));
                OnPropertyChanged(nameof(IsVisibleParameterPrefixSuffix));
            }
        }

        /// <summary>
        /// Видимость полей для ввода префикса и суффикса
        /// </summary>
        public bool IsVisibleStringPrefixSuffix => PrefixSuffixSource == PrefixSuffixSource.String;

        /// <summary>
        /// Видимость полей для префикса и суффикса с параметрами
        /// </summary>
        public bool IsVisibleParameterPrefixSuffix => PrefixSuffixSource == PrefixSuffixSource.Parameter;

        /// <summary>
        /// Префикс
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            set
            {
                if (_prefix == value)
                    return;
                _prefix = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Разделитель префикса и параметра
        /// </summary>
        public string PrefixParameterDelimiter
        {
            get => _prefixParameterDelimiter;
            set
            {
                if (_prefixParameterDelimiter == value)
                    return;
                _prefixParameterDelimiter = value;
                OnPropertyChanged();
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
                if (_suffix == value)
                    return;
                _suffix = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Разделитель суффикса и параметра
        /// </summary>
        public string SuffixParameterDelimiter
        {
            get => _suffixParameterDelimiter;
            set
            {
                if (_suffixParameterDelimiter == value)
                    return;
                _suffixParameterDelimiter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Начальное значение для простой нумерации
        /// </summary>
        public string StartValue
        {
            get => _startValue;
            set
            {
                if (_startValue == value)
                    return;
                _startValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledAlphabet));
            }
        }

        /// <summary>
        /// Шаг
        /// </summary>
        public double Step
        {
            get => _step;
            set
            {
                // Doubles are compared within 1e-09, so a change smaller than that is ignored and
                // raises no notification.
                if (Math.Abs(_step - value) < 1e-09)
                    return;
                _step = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Вид номера
        /// </summary>
        public NumberKind NumberKind
        {
            get => _numberKind;
            set
            {
                if (_numberKind == value)
                    return;
                _numberKind = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCompositeNumber));
                OnPropertyChanged(nameof(IsSimpleNumber));
                OnPropertyChanged(nameof(IsEnabledAlphabet));
                OnPropertyChanged(nameof(IsVisibleMaskParts));
            }
        }

        /// <summary>
        /// Составной номер
        /// </summary>
        public bool IsCompositeNumber => NumberKind == NumberKind.Composite;

        /// <summary>
        /// Простой номер
        /// </summary>
        public bool IsSimpleNumber => NumberKind == NumberKind.Simple;

        /// <summary>
        /// Шаблон составного номера
        /// </summary>
        public string Mask
        {
            get => _mask;
            set
            {
                if (_mask == value)
                    return;
                _mask = value;
                // Parts are synchronized before any notification, so handlers of Mask or
                // IsVisibleMaskParts already see the new layout of MaskParts.
                SynchronizeMaskParts();
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledAlphabet));
                OnPropertyChanged(nameof(IsValidMask));
                OnPropertyChanged(nameof(IsVisibleMaskParts));
            }
        }

        /// <summary>
        /// Маска валидна
        /// </summary>
        public bool IsValidMask
        {
            get
            {
                // Only success matters and both outputs are discarded, so the mask is parsed again
                // on every read.
                return CompositeNumberMask.TryParse(Mask, out _, out _);
            }
        }

        /// <summary>
        /// Есть корректный состав части номера, который нужно контролировать
        /// </summary>
        public bool IsVisibleMaskParts => IsCompositeNumber && IsValidMask;

        /// <summary>
        /// Состав частей составного номера.
        /// </summary>
        public NumberPart[] NumberParts
        {
            // Only the parts shown for the current mask are serialized; stored parts beyond the
            // mask's count are left out.
            get => MaskParts.ToArray();
            set
            {
                // Incoming non-null parts replace storage in order. SynchronizeMaskParts then pads
                // storage if the mask needs more parts and assigns positions. Mask and this setter
                // both synchronize, so the result does not depend on which one deserialization
                // sets first.
                _partsStorage.Clear();
                if (value != null)
                    _partsStorage.AddRange(value.Where(p => p != null));

                SynchronizeMaskParts();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Коллекция для представления в пользовательском интерфейсе. После редактирования отображается в <see cref="NumberParts"/>, из <see cref="NumberParts"/> заполняется при открытии окна.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<NumberPart> MaskParts { get; }

        /// <summary>
        /// Направление нумерации
        /// </summary>
        public OrderDirection OrderDirection
        {
            get => _orderDirection;
            set
            {
                if (_orderDirection == value)
                    return;
                _orderDirection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Текущий алфавит
        /// </summary>
        public Alphabet CurrentAlphabet
        {
            get => _currentAlphabet;
            set
            {
                if (_currentAlphabet == value)
                    return;
                _currentAlphabet = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AlphabetDisplayName));
                OnPropertyChanged(nameof(CabEditAlphabet));
            }
        }

        /// <summary>
        /// Отображаемое имя алфавита
        /// </summary>
        public string AlphabetDisplayName
        {
            get { return AlphabetUtils.GetAlphabetDisplayName(CurrentAlphabet); }
        }

        /// <summary>
        /// Разрешение редактирования алфавита
        /// </summary>
        public bool CabEditAlphabet
        {
            get { return CurrentAlphabet == Alphabet.User; }
        }

        /// <summary>
        /// Команда для установки алфавита для нумерации
        /// </summary>
        public ICommand SetAlphabetCommand
        {
            get
            {
                // A new command object is created on every read of this property.
                return new RelayCommand<Alphabet>(
                    alphabet =>
                    {
                        CurrentAlphabet = alphabet;
                    });
            }
        }

        /// <summary>
        /// Разрешение редактирования алфавита
        /// </summary>
        public bool IsEnabledAlphabet
        {
            // For composite numbers this checks whether any mask part contains a letter; for
            // simple numbers it checks whether StartValue consists only of letters.
            get { return IsCompositeNumber ? IsMaskWithLetters() : IsAlphabetNumeration(); }
        }

        /// <summary>
        /// Выполнить группировку по параметру
        /// </summary>
        public bool GroupByParameter
        {
            get => _groupByParameter;
            set
            {
                if (_groupByParameter == value)
                    return;
                _groupByParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для группировки
        /// </summary>
        [XmlIgnore]
        public ExtParameter ParameterForGrouping
        {
            get => _parameterForGrouping;
            set
            {
                if (ReferenceEquals(_parameterForGrouping, value))
                    return;
                _parameterForGrouping = value;
                if (value != null)
                    ParameterForGroupingName = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметр для группировки - имя параметра
        /// </summary>
        public string ParameterForGroupingName
        {
            get => _parameterForGroupingName;
            set
            {
                if (_parameterForGroupingName == value)
                    return;
                _parameterForGroupingName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Источник группировки
        /// </summary>
        public GroupingSource GroupingSource
        {
            get => _groupingSource;
            set
            {
                if (_groupingSource == value)
                    return;
                _groupingSource = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsGroupingByScheduleGroups));
            }
        }

        /// <summary>
        /// Группировка по группам режима «Ведомости»
        /// </summary>
        public bool IsGroupingByScheduleGroups => GroupingSource == GroupingSource.ScheduleGroups;

        /// <summary>
        /// Выполнить доп. сортировку
        /// </summary>
        public bool AdditionalSorting
        {
            get => _additionalSorting;
            set
            {
                if (_additionalSorting == value)
                    return;
                _additionalSorting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры дополнительно сортировки
        /// </summary>
        public SortingParameter[] SortingParameters
        {
            get => SortingItems.ToArray();
            set
            {
                // Handlers are detached first because Clear raises a Reset event with null
                // OldItems, and SortingItemsOnCollectionChanged could not unsubscribe them from
                // that.
                foreach (var sortingParameter in SortingItems)
                    sortingParameter.PropertyChanged -= SortingParameterOnPropertyChanged;

                SortingItems.Clear();
                if (value != null)
                    foreach (var sortingParameter in value.Where(p => p != null).Take(MaxSortingParameters))
                        SortingItems.Add(sortingParameter);
            }
        }

        /// <summary>
        /// Коллекция для представления в пользовательском интерфейсе. Тут <see cref="ExtParameter"/>  заполняется контролами, которые привязаны к <see cref="Parameters"/>, откуда заполняется <see cref="SortingItems"/>. <see cref="SortingParameters"/> заполняется из того, что выбрал пользователь, и должно соответствовать <see cref="SortingItems"/>.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<SortingParameter> SortingItems { get; }

        /// <summary>
        /// Максимальное число параметров сортировки
        /// </summary>
        public static int MaxSortingParameters => 10;

        /// <summary>
        /// Возможные действия при значении параметров сортировки для элементов в группе
        /// </summary>
        public InGroupBehaviour InGroupBehaviour
        {
            get => _inGroupBehaviour;
            set
            {
                if (_inGroupBehaviour == value)
                    return;
                _inGroupBehaviour = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Список выбранных элементов
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Element> Elements { get; }

        /// <summary>
        /// Список параметров
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ExtParameter> Parameters { get; }

        /// <summary>
        /// Список всех параметров - для префикса и суффикса
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ExtParameter> PrefixSuffixParameters { get; }

        /// <summary>
        /// Список параметров для группировки
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<ExtParameter> GroupParameters { get; }

        /// <summary>
        /// Фильтр для корректировки списка элементов
        /// </summary>
        public ElementApplyFilter ElementApplyFilter
        {
            get => _elementApplyFilter;
            set
            {
                if (ReferenceEquals(_elementApplyFilter, value))
                    return;
                _elementApplyFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Порядок нумерации
        /// </summary>
        public LocationOrder LocationOrder
        {
            get => _locationOrder;
            set
            {
                if (_locationOrder == value)
                    return;
                _locationOrder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Способ выбора элементов
        /// </summary>
        public ElementsSelectionType SelectionType
        {
            get => _selectionType;
            set
            {
                if (_selectionType == value)
                    return;
                _selectionType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Координата пересечения для сплайнов
        /// </summary>
        public SplineIntersectionMode SplineIntersectionMode
        {
            get => _splineIntersectionMode;
            set
            {
                if (_splineIntersectionMode == value)
                    return;
                _splineIntersectionMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Только вложенные семейства
        /// </summary>
        public bool OnlyNestedFamilies
        {
            get => _onlyNestedFamilies;
            set
            {
                if (_onlyNestedFamilies == value)
                    return;
                _onlyNestedFamilies = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Значение начала нумерации будет взято из текущего алфавита
        /// </summary>
        /// <returns></returns>
        public bool IsAlphabetNumeration()
        {
            // Composite numbers and a null or empty start value never count; "AB" gives true and
            // "A1" gives false.
            if (IsCompositeNumber || string.IsNullOrEmpty(StartValue))
                return false;
            return StartValue.All(char.IsLetter);
        }

        /// <summary>
        /// Клонирует объект
        /// </summary>
        public NumberingConfiguration Clone()
        {
            // Only serializable members are copied, so elements, ExtParameter references and the
            // parameter lists are not carried over. The copy has to be resolved again through
            // SetElements and SelectParameters, and it gets a fresh Id.
            var serializer = new XmlSerializer(typeof(NumberingConfiguration));
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, this);
                ms.Position = 0;
                var newConfig = (NumberingConfiguration)serializer.Deserialize(ms);
                newConfig.Id = Guid.NewGuid();
                return newConfig;
            }
        }

        /// <summary>
        /// Задает коллекцию выбранных элементов
        /// </summary>
        /// <param name="elements"></param>
        public void SetElements(IEnumerable<Element> elements)
        {
            // The previous selection is replaced, not appended to; an empty input leaves no
            // document recorded, so a later RefreshElements clears everything.
            ClearElements();
            foreach (var element in elements)
            {
                Elements.Add(element);
                _elementIds.Add(element.Id);
                // Only the first element's document is recorded, and RefreshElements checks
                // against that one.
                _elementsDocument ??= element.Document;
            }
        }

        /// <summary>
        /// Очищает коллекцию выбранных элементов
        /// </summary>
        public void ClearElements()
        {
            Elements.Clear();
            _elementIds.Clear();
            _elementsDocument = null;
        }

        /// <summary>
        /// Обновляет сохранённые выбранные элементы на основе переданного документа Revit: удаляет
        /// невалидные/отсутствующие элементы, перезагружает данные и обновляет внутренний список Elements.
        /// </summary>
        /// <param name="document">Документ Revit для обновления</param>
        public void RefreshElements(Document document)
        {
            // Агрессивная инвалидация:
            // любой сомнительный нюанс - полная очистка
            if (document == null ||
                _elementsDocument == null ||
                !_elementsDocument.IsValidObject ||
                !_elementsDocument.Equals(document))
            {
                // This also applies when SetElements received no elements, because no document was
                // recorded then.
                ClearElements();
                return;
            }

            // Удаляем невалидные ID
            for (var i = _elementIds.Count - 1; i >= 0; i--)
            {
                var element = document.GetElement(_elementIds[i]);
                if (element == null || !element.IsValidObject)
                {
                    _elementIds.RemoveAt(i);
                }
            }

            // Синхронизируем активный список с удержанием существующего порядка.
            Elements.Clear();
            foreach (var id in _elementIds)
            {
                // Elements is filled with instances fetched from the given document, one for each
                // id that survived the check above.
                Elements.Add(document.GetElement(id));
            }
        }

        /// <summary>
        /// Задает коллекции параметров
        /// </summary>
        /// <param name="parameters">Параметры в алфавитном порядке</param>
        /// <param name="prefixSuffixParameters">Параметры для префикса или суффикса в алфавитном порядке</param>
        /// <param name="groupParameters">Параметры для группировки в алфавитном порядке</param>
        /// <param name="sortingParameters">Параметры для сортировки в порядке заполнения</param>
        public void SelectParameters(
            IEnumerable<ExtParameter> parameters,
            IEnumerable<ExtParameter> prefixSuffixParameters,
            IEnumerable<ExtParameter> groupParameters,
            IEnumerable<ExtParameter> sortingParameters = null)
        {
            // Names are captured before any assignment, because setting Parameter,
            // ParameterForPrefix or ParameterForSuffix overwrites the stored name with the name of
            // whichever parameter was chosen.
            var pl = parameters.ToList();
            var sl = prefixSuffixParameters.ToList();
            var parameterName = ParameterName;
            var prefixParameterName = PrefixParameterName;
            var suffixParameterName = SuffixParameterName;
            // Fallback chain: the stored name, then the built-in Mark parameter, then the first
            // parameter in the list; an empty list yields null and leaves ParameterName unchanged.
            Parameter = pl.FirstOrDefault(p => p.Name == parameterName) ??
                        pl.FirstOrDefault(p => p.IsMatchBuiltInParameter(BuiltInParameter.ALL_MODEL_MARK)) ??
                        pl.FirstOrDefault();
            // Prefix and suffix fall back to the first parameter in their list when the stored
            // name is not found.
            ParameterForPrefix = sl.FirstOrDefault(p => p.Name == prefixParameterName) ??
                                 sl.FirstOrDefault();
            ParameterForSuffix = sl.FirstOrDefault(p => p.Name == suffixParameterName) ??
                                 sl.FirstOrDefault();

            var gl = groupParameters.ToList();
            // Grouping has no fallback: if the stored name is not in the list,
            // ParameterForGrouping becomes null and keeps its name.
            ParameterForGrouping = gl.FirstOrDefault(p => p.Name == ParameterForGroupingName);

            // Without an explicit sorting list, sorting items resolve against the grouping
            // parameters. Items whose name is not found get null, and their ParameterName is kept.
            var sortingList = sortingParameters?.ToList() ?? gl;
            foreach (var sortingParameter in SortingItems)
                sortingParameter.Parameter =
                    sortingList.FirstOrDefault(p => p.Name == sortingParameter.ParameterName);

            // Stored names are restored after fallbacks. For example, if "Comments" was saved but
            // only Mark matched, Parameter is Mark while ParameterName goes back to "Comments". An
            // empty stored name leaves the fallback's name.
            if (!string.IsNullOrEmpty(parameterName))
                ParameterName = parameterName;
            if (!string.IsNullOrEmpty(prefixParameterName))
                PrefixParameterName = prefixParameterName;
            if (!string.IsNullOrEmpty(suffixParameterName))
                SuffixParameterName = suffixParameterName;
        }

        /// <summary>
        /// Очищает все бинды
        /// Используется, если элементы отличаются
        /// </summary>
        public void ClearParameters()
        {
            // Assigning null to each parameter keeps its stored name, since the setters skip names
            // on null, so a later SelectParameters can restore the choices.
            Parameter = null;
            ParameterForPrefix = null;
            ParameterForSuffix = null;
            ParameterForGrouping = null;
            foreach (var sortingParameter in SortingItems)
                sortingParameter.Parameter = null;
            Parameters.Clear();
            PrefixSuffixParameters.Clear();
            GroupParameters.Clear();
        }

        private bool IsMaskWithLetters()
        {
            // True only when the mask parses and at least one of its part strings contains a
            // letter.
            return CompositeNumberMask.TryParse(Mask, out var parsedMask, out _)
                   && parsedMask.Parts.Any(p => p.Any(char.IsLetter));
        }

        private void SynchronizeMaskParts()
        {
            // An unparsable mask leaves storage and MaskParts untouched, so the last valid layout
            // stays until the mask parses again.
            if (!CompositeNumberMask.TryParse(Mask, out var parsedMask, out _))
                return;

            var partsCount = parsedMask.Parts.Count;
            // Storage grows with default parts but never shrinks, so a part's settings come back
            // when a shortened mask is lengthened again.
            while (_partsStorage.Count < partsCount)
            {
                _partsStorage.Add(new NumberPart());
            }

            for (var index = 0; index < partsCount; index++)
            {
                var storedPart = _partsStorage[index];
                if (index < MaskParts.Count)
                {
                    // A slot is replaced only when a different object sits there, as after
                    // NumberParts is reassigned; the change subscription moves from the old part
                    // to the new one.
                    if (!ReferenceEquals(MaskParts[index], storedPart))
                    {
                        MaskParts[index].PropertyChanged -= OnNumberPartPropertyChanged;
                        MaskParts[index] = storedPart;
                        storedPart.PropertyChanged += OnNumberPartPropertyChanged;
                    }
                }
                else
                {
                    MaskParts.Add(storedPart);
                    storedPart.PropertyChanged += OnNumberPartPropertyChanged;
                }

                // Positions are 1-based and only the final part is marked last; a three-part mask
                // gives positions 1, 2 and 3, with IsLast set on 3 and each start value taken from
                // the parsed part.
                storedPart.SetPosition(index + 1, parsedMask.Parts[index], index == partsCount - 1);
            }

            // Parts beyond the mask's count are removed from the view and unsubscribed, but they
            // stay in storage.
            while (MaskParts.Count > partsCount)
            {
                MaskParts[MaskParts.Count - 1].PropertyChanged -= OnNumberPartPropertyChanged;
                MaskParts.RemoveAt(MaskParts.Count - 1);
            }
        }

        private void OnNumberPartPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only persisted settings bubble up; the position, start value and IsLast changes made
            // by SetPosition raise no NumberParts notification.
            if (e.PropertyName is nameof(NumberPart.Step)
                or nameof(NumberPart.Limit)
                or nameof(NumberPart.ChangeMode))
            {
                OnPropertyChanged(nameof(NumberParts));
            }
        }

        /// <summary>
        /// Keeps item subscriptions in step with the collection, so a change to any sorting item's
        /// property also notifies SortingParameters.
        /// </summary>
        private void SortingItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SortingParameter item in e.OldItems)
                    item.PropertyChanged -= SortingParameterOnPropertyChanged;
            }

            if (e.NewItems != null)
            {
                foreach (SortingParameter item in e.NewItems)
                    item.PropertyChanged += SortingParameterOnPropertyChanged;
            }

            OnPropertyChanged(nameof(SortingParameters));
        }

        private void SortingParameterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SortingParameters));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in how elements are picked invalidates both the current selection and the
            // parameters resolved from it.
            if (e.PropertyName is nameof(SelectionType) or nameof(SplineIntersectionMode))
            {
                ClearElements();
                ClearParameters();
            }
        }
    }
}
