/*
 * Holds one named set of settings as observable properties for binding: numbering options, view
 * copy mode and dependent-view options, name prefixes, suffixes and find/replace rows for views,
 * schedules and legends, and view range or depth offsets. Every full setter returns early when the
 * value is unchanged and otherwise calls OnPropertyChanged from ObservableObject. Rows live in
 * ObservableCollections edited through Add and Remove commands that are built anew on each read.
 * Members marked XmlIgnore are left out by XmlSerializer, and Clone builds a new instance with
 * every row cloned, so the copy can be edited apart from the source.
 */
namespace ralriTro.Models;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

public class Configuration : ObservableObject, ICloneable<Configuration>
{
    /// <summary>
    /// Backing fields without an initializer start at the type default: null for _name and
    /// _selectedViewTemplate, false for the flags, zero for the offset value and Space for the
    /// separator.
    /// </summary>
    private string _name;
    private bool _notUseNumeric;
    /// <summary>
    /// Never hides this field from debugger variable windows; the TryFindExistingNumbering property
    /// that wraps it stays visible.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _tryFindExistingNumbering;
    private bool _separateNumbering;
    private Enums.NumberingSeparator _numberingSeparator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isCheckedOpenNewViews;
    /// <summary>
    /// Defaults a new instance starts with: the name part added at the end, plain duplicate
    /// copying, and all three dependent-view options on. XmlSerializer creates objects through the
    /// parameterless constructor, so these values also remain for any element absent from the XML.
    /// </summary>
    private Enums.NumberingPosition _createSheetNameAddPosition = Enums.NumberingPosition.End;
    private Enums.ViewCopyOptions _viewCopyOptions = Enums.ViewCopyOptions.Duplicate;
    private bool _dependentCropView = true;
    private bool _dependentCropRegionVisible = true;
    private bool _dependentAnnotationCrop = true;
    /// <summary>
    /// Name parts start as empty strings rather than null, so a new instance can be joined into
    /// names directly; a setter can still store null.
    /// </summary>
    private string _viewNamePrefix = string.Empty;
    private string _viewNameSuffix = string.Empty;
    private bool _viewResetTemporaryView;
    private string _selectedViewTemplate;
    private bool _offsetViewRange;
    private bool _offsetViewDepth;
    private int _viewRangeOrDepthOffsetValue;
    /// <summary>
    /// The ViewRangeOrDepthOffsetSign getter rewrites this field to "+" whenever it holds anything
    /// outside OffsetSigns.
    /// </summary>
    private string _viewRangeOrDepthOffsetSign = "+";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isCopyForNextLevel;
    private string _scheduleNamePrefix = string.Empty;
    private string _scheduleNameSuffix = string.Empty;
    private string _legendNamePrefix = string.Empty;
    private string _legendNameSuffix = string.Empty;
    private bool _legendResetTemporaryView;

    /// <summary>
    /// Left out of XML and not copied by Clone, so a deserialized or cloned instance has a null
    /// MainWindow until one is assigned.
    /// </summary>
    [XmlIgnore]
    public MainWindow MainWindow { get; set; }

    public string Name
    {
        get => _name;
        set
        {
            // String == compares content, so assigning equal text triggers no change notice; the
            // same guard is repeated in every full setter below.
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public Enums.NumberingPosition CreateSheetNameAddPosition
    {
        get => _createSheetNameAddPosition;
        set
        {
            if (_createSheetNameAddPosition == value)
                return;
            _createSheetNameAddPosition = value;
            OnPropertyChanged(nameof(CreateSheetNameAddPosition));
        }
    }

    public bool NotUseNumeric
    {
        get => _notUseNumeric;
        set
        {
            if (_notUseNumeric == value)
                return;
            _notUseNumeric = value;
            OnPropertyChanged(nameof(NotUseNumeric));
        }
    }

    public bool TryFindExistingNumbering
    {
        get => _tryFindExistingNumbering;
        set
        {
            if (_tryFindExistingNumbering == value)
                return;
            _tryFindExistingNumbering = value;
            OnPropertyChanged(nameof(TryFindExistingNumbering));
        }
    }

    public bool SeparateNumbering
    {
        get => _separateNumbering;
        set
        {
            if (_separateNumbering == value)
                return;
            _separateNumbering = value;
            OnPropertyChanged(nameof(SeparateNumbering));
        }
    }

    /// <summary>
    /// Default is Space, the zero value of NumberingSeparator, because the backing field has no
    /// initializer.
    /// </summary>
    public Enums.NumberingSeparator NumberingSeparator
    {
        get => _numberingSeparator;
        set
        {
            if (_numberingSeparator == value)
                return;
            _numberingSeparator = value;
            OnPropertyChanged(nameof(NumberingSeparator));
        }
    }

    public bool IsCheckedOpenNewViews
    {
        get => _isCheckedOpenNewViews;
        set
        {
            if (_isCheckedOpenNewViews == value)
                return;
            _isCheckedOpenNewViews = value;
            OnPropertyChanged(nameof(IsCheckedOpenNewViews));
        }
    }

    /// <summary>
    /// Plain auto-property: assigning it from code calls no OnPropertyChanged, unlike the
    /// properties around it.
    /// </summary>
    public bool LeaveWindowOpen { get; set; }

    public Enums.ViewCopyOptions ViewCopyOptions
    {
        get => _viewCopyOptions;
        set
        {
            if (_viewCopyOptions == value)
                return;
            _viewCopyOptions = value;
            OnPropertyChanged(nameof(ViewCopyOptions));
            // IsVisibleDependedViewSettings is computed from this value and has no setter, so its
            // change notice must be raised here for bindings to refresh it.
            OnPropertyChanged(nameof(IsVisibleDependedViewSettings));
        }
    }

    /// <summary>
    /// True only for AsDependent; Duplicate and WithDetailing both give false. Being derived, it is
    /// excluded from XML.
    /// </summary>
    [XmlIgnore]
    public bool IsVisibleDependedViewSettings => ViewCopyOptions == Enums.ViewCopyOptions.AsDependent;

    public bool DependentCropView
    {
        get => _dependentCropView;
        set
        {
            if (_dependentCropView == value)
                return;
            _dependentCropView = value;
            OnPropertyChanged(nameof(DependentCropView));
        }
    }

    public bool DependentCropRegionVisible
    {
        get => _dependentCropRegionVisible;
        set
        {
            if (_dependentCropRegionVisible == value)
                return;
            _dependentCropRegionVisible = value;
            OnPropertyChanged(nameof(DependentCropRegionVisible));
        }
    }

    public bool DependentAnnotationCrop
    {
        get => _dependentAnnotationCrop;
        set
        {
            if (_dependentAnnotationCrop == value)
                return;
            _dependentAnnotationCrop = value;
            OnPropertyChanged(nameof(DependentAnnotationCrop));
        }
    }

    public string ViewNamePrefix
    {
        get => _viewNamePrefix;
        set
        {
            if (_viewNamePrefix == value)
                return;
            _viewNamePrefix = value;
            OnPropertyChanged(nameof(ViewNamePrefix));
        }
    }

    public string ViewNameSuffix
    {
        get => _viewNameSuffix;
        set
        {
            if (_viewNameSuffix == value)
                return;
            _viewNameSuffix = value;
            OnPropertyChanged(nameof(ViewNameSuffix));
        }
    }

    /// <summary>
    /// Collections have public setters so XmlSerializer and Clone can assign them; the initializer
    /// makes them empty rather than null on a new instance.
    /// </summary>
    public ObservableCollection<FindAndReplace> ViewNameFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<FindAndReplaceParameter> ViewParameterFindAndReplaceParameterItems { get; set; } = new();

    public ObservableCollection<FindAndReplaceParameter> ViewParameterClearParameterValueItems { get; set; } = new();

    /// <summary>
    /// Each read of a command property returns a new RelayCommand; its lambda reads the collection
    /// property when it runs, so it acts on whatever collection is assigned at that moment.
    /// </summary>
    public ICommand AddViewNameFindAndReplaceItemCommand => new RelayCommand(() => ViewNameFindAndReplaceItems.Add(new FindAndReplace()));

    /// <summary>
    /// ObservableCollection.Remove leaves the list unchanged and returns false for an item not in
    /// it, including null, and the command ignores that result.
    /// </summary>
    public ICommand RemoveViewNameFindAndReplaceItemCommand => new RelayCommand<FindAndReplace>(item => ViewNameFindAndReplaceItems.Remove(item));

    public ICommand AddViewParameterFindAndReplaceParameterItemCommand => new RelayCommand(() => ViewParameterFindAndReplaceParameterItems.Add(new FindAndReplaceParameter()));

    public ICommand RemoveViewParameterFindAndReplaceParameterItemCommand => new RelayCommand<FindAndReplaceParameter>(item => ViewParameterFindAndReplaceParameterItems.Remove(item));

    public ICommand AddViewParameterClearParameterValueItemCommand => new RelayCommand(() => ViewParameterClearParameterValueItems.Add(new FindAndReplaceParameter()));

    public ICommand RemoveViewParameterClearParameterValueItemCommand => new RelayCommand<FindAndReplaceParameter>(item => ViewParameterClearParameterValueItems.Remove(item));

    public bool ViewResetTemporaryView
    {
        get => _viewResetTemporaryView;
        set
        {
            if (_viewResetTemporaryView == value)
                return;
            _viewResetTemporaryView = value;
            OnPropertyChanged(nameof(ViewResetTemporaryView));
        }
    }

    /// <summary>
    /// Kept as a plain string, null until set; Clone copies it unchanged.
    /// </summary>
    public string SelectedViewTemplate
    {
        get => _selectedViewTemplate;
        set
        {
            if (_selectedViewTemplate == value)
                return;
            _selectedViewTemplate = value;
            OnPropertyChanged(nameof(SelectedViewTemplate));
        }
    }

    public bool IsCopyForNextLevel
    {
        get => _isCopyForNextLevel;
        set
        {
            if (_isCopyForNextLevel == value)
                return;
            _isCopyForNextLevel = value;
            OnPropertyChanged(nameof(IsCopyForNextLevel));
        }
    }

    /// <summary>
    /// OffsetViewRange and OffsetViewDepth are independent flags; nothing here stops both being
    /// true, and both share the single offset value and sign below.
    /// </summary>
    public bool OffsetViewRange
    {
        get => _offsetViewRange;
        set
        {
            if (_offsetViewRange == value)
                return;
            _offsetViewRange = value;
            OnPropertyChanged(nameof(OffsetViewRange));
        }
    }

    public bool OffsetViewDepth
    {
        get => _offsetViewDepth;
        set
        {
            if (_offsetViewDepth == value)
                return;
            _offsetViewDepth = value;
            OnPropertyChanged(nameof(OffsetViewDepth));
        }
    }

    /// <summary>
    /// No rule ties this value to the sign: both 5 with "-" and -5 with "+" can be stored.
    /// </summary>
    public int ViewRangeOrDepthOffsetValue
    {
        get => _viewRangeOrDepthOffsetValue;
        set
        {
            if (_viewRangeOrDepthOffsetValue == value)
                return;
            _viewRangeOrDepthOffsetValue = value;
            OnPropertyChanged(nameof(ViewRangeOrDepthOffsetValue));
        }
    }

    public string ViewRangeOrDepthOffsetSign
    {
        get
        {
            // Normalizes on read: null, empty, or any text other than "-" or "+", such as a value
            // read from XML, is replaced by "+" in the field, and this write calls no
            // OnPropertyChanged.
            if (string.IsNullOrEmpty(_viewRangeOrDepthOffsetSign) || !OffsetSigns.Contains(_viewRangeOrDepthOffsetSign))
                _viewRangeOrDepthOffsetSign = "+";
            return _viewRangeOrDepthOffsetSign;
        }

        set
        {
            // The setter accepts any string; only the getter above restricts what is returned.
            if (_viewRangeOrDepthOffsetSign == value)
                return;
            _viewRangeOrDepthOffsetSign = value;
            OnPropertyChanged(nameof(ViewRangeOrDepthOffsetSign));
        }
    }

    /// <summary>
    /// Sign choices; a new two-element array is returned on each read, "-" then "+", and XmlIgnore
    /// keeps it out of the saved settings.
    /// </summary>
    [XmlIgnore]
    public string[] OffsetSigns => new[] { "-", "+" };

    public string ScheduleNamePrefix
    {
        get => _scheduleNamePrefix;
        set
        {
            if (_scheduleNamePrefix == value)
                return;
            _scheduleNamePrefix = value;
            OnPropertyChanged(nameof(ScheduleNamePrefix));
        }
    }

    public string ScheduleNameSuffix
    {
        get => _scheduleNameSuffix;
        set
        {
            if (_scheduleNameSuffix == value)
                return;
            _scheduleNameSuffix = value;
            OnPropertyChanged(nameof(ScheduleNameSuffix));
        }
    }

    public ObservableCollection<FindAndReplace> ScheduleNameFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<FindAndReplace> ScheduleFiltersFindAndReplaceItems { get; set; } = new();

    /// <summary>
    /// Rows of prefix/suffix pairs; the only list whose commands also refresh a derived property,
    /// HasFilterIncrementItems.
    /// </summary>
    public ObservableCollection<ScheduleFilterIncrementData> ScheduleFilterIncrementDataItems { get; set; } = new();

    public ObservableCollection<FindAndReplace> ScheduleHeadersFindAndReplaceItems { get; set; } = new();

    public ICommand AddScheduleNameFindAndReplaceItemCommand => new RelayCommand(() => ScheduleNameFindAndReplaceItems.Add(new FindAndReplace()));

    public ICommand RemoveScheduleNameFindAndReplaceItemCommand => new RelayCommand<FindAndReplace>(item => ScheduleNameFindAndReplaceItems.Remove(item));

    public ICommand AddScheduleFiltersFindAndReplaceItemCommand => new RelayCommand(() => ScheduleFiltersFindAndReplaceItems.Add(new FindAndReplace()));

    public ICommand RemoveScheduleFiltersFindAndReplaceItemCommand => new RelayCommand<FindAndReplace>(item => ScheduleFiltersFindAndReplaceItems.Remove(item));

    /// <summary>
    /// Команда добавления префикса и суффикса по каждому фильтру
    /// </summary>
    public ICommand AddScheduleFilterIncrementDataItemCommand => new RelayCommand(() =>
    {
        ScheduleFilterIncrementDataItems.Add(new ScheduleFilterIncrementData());
        // HasFilterIncrementItems is computed from Count, so the command raises its change after
        // adding; editing the collection directly or replacing it raises nothing for it.
        OnPropertyChanged(nameof(HasFilterIncrementItems));
    });

    /// <summary>
    /// Команда удаления префикса и суффикса по каждому фильтру
    /// </summary>
    public ICommand RemoveScheduleFilterIncrementDataItemCommand => new RelayCommand<ScheduleFilterIncrementData>(item =>
    {
        ScheduleFilterIncrementDataItems.Remove(item);
        // The notice is raised after Remove even when the item was not in the list.
        OnPropertyChanged(nameof(HasFilterIncrementItems));
    });

    /// <summary>
    /// False for an empty list; after one Add command it becomes true.
    /// </summary>
    public bool HasFilterIncrementItems => ScheduleFilterIncrementDataItems.Count > 0;

    public ICommand AddScheduleHeadersFindAndReplaceItemCommand => new RelayCommand(() => ScheduleHeadersFindAndReplaceItems.Add(new FindAndReplace()));

    public ICommand RemoveScheduleHeadersFindAndReplaceItemCommand => new RelayCommand<FindAndReplace>(item => ScheduleHeadersFindAndReplaceItems.Remove(item));

    #region Leyend

    /// <summary>
    /// Префикс имени для условных обозначений
    /// </summary>
    public string LegendNamePrefix
    {
        get => _legendNamePrefix;
        set
        {
            // Same guard as the other setters; null is stored as given, replacing the empty-string
            // default.
            if (_legendNamePrefix == value)
                return;
            _legendNamePrefix = value;
            OnPropertyChanged(nameof(LegendNamePrefix));
        }
    }

    /// <summary>
    /// Суффикс имени для условных обозначений
    /// </summary>
    public string LegendNameSuffix
    {
        get => _legendNameSuffix;
        set
        {
            if (_legendNameSuffix == value)
                return;
            _legendNameSuffix = value;
            OnPropertyChanged(nameof(LegendNameSuffix));
        }
    }

    /// <summary>
    /// Сбросить временный вид в активном виде
    /// </summary>
    public bool LegendResetTemporaryView
    {
        get => _legendResetTemporaryView;
        set
        {
            if (_legendResetTemporaryView == value)
                return;
            _legendResetTemporaryView = value;
            OnPropertyChanged(nameof(LegendResetTemporaryView));
        }
    }

    /// <summary>
    /// Набор строк для замен в ИМЕНИ условных обозначений
    /// </summary>
    public ObservableCollection<FindAndReplace> LegendNameFindAndReplaceItems { get; set; } = new();

    /// <summary>
    /// Наборы строк для замен в ПАРАМЕТРАХ условных обозначений
    /// </summary>
    public ObservableCollection<FindAndReplaceParameter> LegendParameterFindAndReplaceParameterItems { get; set; } = new();

    /// <summary>
    /// Команда добавления строки в наборе строк для замен в ИМЕНИ условных обозначений
    /// </summary>
    public ICommand AddLegendNameFindAndReplaceItemCommand => new RelayCommand(() => LegendNameFindAndReplaceItems.Add(new FindAndReplace()));

    /// <summary>
    /// Команда удаления строки из наборе строк для замен в ИМЕНИ условных обозначений
    /// </summary>
    public ICommand RemoveLegendNameFindAndReplaceItemCommand => new RelayCommand<FindAndReplace>(item => LegendNameFindAndReplaceItems.Remove(item));

    /// <summary>
    /// Команда добавления набора строк для замен в ПАРАМЕТРАХ условных обозначений
    /// </summary>
    public ICommand AddLegendParameterFindAndReplaceParameterItemCommand => new RelayCommand(() => LegendParameterFindAndReplaceParameterItems.Add(new FindAndReplaceParameter()));

    /// <summary>
    /// Команда удаления строки из набора строк для замен в ПАРАМЕТРАХ условных обозначений
    /// </summary>
    public ICommand RemoveLegendParameterFindAndReplaceParameterItemCommand => new RelayCommand<FindAndReplaceParameter>(item => LegendParameterFindAndReplaceParameterItems.Remove(item));

    #endregion

    /// <summary>
    /// Глубокое клонирование
    /// </summary>
    public Configuration Clone()
    {
        // Value properties go through their setters, so the new object raises change notices for
        // each value that differs from its defaults, before anyone can subscribe.
        // ViewRangeOrDepthOffsetSign is read through its getter, so the copy gets "-" or "+". Each
        // list is rebuilt from Clone of every row, so adding, removing or editing rows in the copy
        // leaves the source intact; MainWindow is not copied.
        return new Configuration
        {
            Name = Name,
            CreateSheetNameAddPosition = CreateSheetNameAddPosition,
            NotUseNumeric = NotUseNumeric,
            TryFindExistingNumbering = TryFindExistingNumbering,
            SeparateNumbering = SeparateNumbering,
            NumberingSeparator = NumberingSeparator,
            IsCheckedOpenNewViews = IsCheckedOpenNewViews,
            LeaveWindowOpen = LeaveWindowOpen,
            ViewCopyOptions = ViewCopyOptions,

            DependentCropView = DependentCropView,
            DependentCropRegionVisible = DependentCropRegionVisible,
            DependentAnnotationCrop = DependentAnnotationCrop,

            ViewNamePrefix = ViewNamePrefix,
            ViewNameSuffix = ViewNameSuffix,
            ViewNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ViewNameFindAndReplaceItems.Select(i => i.Clone())),
            ViewParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(ViewParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
            ViewParameterClearParameterValueItems = new ObservableCollection<FindAndReplaceParameter>(ViewParameterClearParameterValueItems.Select(i => i.Clone())),
            ViewResetTemporaryView = ViewResetTemporaryView,
            SelectedViewTemplate = SelectedViewTemplate,

            OffsetViewRange = OffsetViewRange,
            OffsetViewDepth = OffsetViewDepth,
            ViewRangeOrDepthOffsetValue = ViewRangeOrDepthOffsetValue,
            ViewRangeOrDepthOffsetSign = ViewRangeOrDepthOffsetSign,

            IsCopyForNextLevel = IsCopyForNextLevel,

            ScheduleNamePrefix = ScheduleNamePrefix,
            ScheduleNameSuffix = ScheduleNameSuffix,
            ScheduleFilterIncrementDataItems = new ObservableCollection<ScheduleFilterIncrementData>(ScheduleFilterIncrementDataItems.Select(i => i.Clone())),
            ScheduleNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleNameFindAndReplaceItems.Select(i => i.Clone())),
            ScheduleFiltersFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleFiltersFindAndReplaceItems.Select(i => i.Clone())),
            ScheduleHeadersFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleHeadersFindAndReplaceItems.Select(i => i.Clone())),

            LegendNamePrefix = LegendNamePrefix,
            LegendNameSuffix = LegendNameSuffix,
            LegendResetTemporaryView = LegendResetTemporaryView,
            LegendNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(LegendNameFindAndReplaceItems.Select(i => i.Clone())),
            LegendParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(LegendParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
        };
    }
}
