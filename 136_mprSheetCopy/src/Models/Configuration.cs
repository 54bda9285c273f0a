/*
 * Stores one named set of settings as bindable state. Each public property with a body wraps a
 * private field, returns early when the new value equals the stored one, and otherwise raises a
 * change notification through ObservableObject so bound controls refresh. Members marked XmlIgnore
 * are computed or runtime-only and stay out of XML serialization; the others are written and read
 * back through their public setters. Four options are gated by Command.IsFullVersion: their
 * setters remember the requested value but store false in the limited mode, and
 * RestoreRestrictedModeOptions later writes the remembered values back. Clone builds a separate
 * instance and rebuilds each list from its items' Clone results.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;
using mprSheetCopy.Enums;
namespace mprSheetCopy.Models;

/// <summary>
/// ObservableObject supplies the OnPropertyChanged method that each hand-written setter calls after
/// storing a new value. The generic clone contract is met by Clone near the end, which returns a
/// new Configuration instead of sharing this one.
/// </summary>
public class Configuration : ObservableObject, ModPlusAPI.Abstractions.ICloneable<Configuration>
{
    private string _name;
    /// <summary>
    /// Only this numbering position has an explicit initial value, End. The sheet-collection, view,
    /// schedule and legend positions declared further down have no initializer, so they start at
    /// their type's default.
    /// </summary>
    private NumberingPosition _createSheetNameAddPosition = NumberingPosition.End;
    private bool _copyWithViews;
    private bool _duplicateLegends;
    private bool _duplicateSchedule;
    private bool _duplicateTextNotes;
    private bool _duplicateRasterImages;
    private bool _duplicateGenericAnnotations;
    private bool _createScheduleCopy;
    private bool _createLegendCopy;
    private bool _notUseNumeric;
    private bool _separateNumbering;
    private NumberingSeparator _numberingSeparator;
    private bool _copySheetsParametersValues;
    private bool _copyTitleBlockParameterValues;
    /// <summary>
    /// Starts as the literal "CURRENT". XmlSerializer calls a setter only for elements present in
    /// the document, so a stored configuration without this element keeps that initial value.
    /// </summary>
    private string _selectedTitleBlockName = "CURRENT";

    /// <summary>
    /// Prefix and suffix texts start as empty strings rather than null, so reading them on a fresh
    /// instance yields empty text. The other name and selection strings initialised to string.Empty
    /// below behave the same way.
    /// </summary>
    private string _sheetNumberPrefix = string.Empty;
    private string _sheetNumberSuffix = string.Empty;

    private string _sheetNamePrefix = string.Empty;
    private string _sheetNameSuffix = string.Empty;

    private string _sheetCollectionPrefix = string.Empty;
    private string _sheetCollectionSuffix = string.Empty;

    private string _selectedSheetCollectionName = string.Empty;

    /// <summary>
    /// Starts as Duplicate, so IsVisibleDependedViewSettings reads false until ViewCopyOptions
    /// becomes AsDependent. The three dependent-view flags that follow start true whatever the copy
    /// mode is.
    /// </summary>
    private ViewCopyOptions _viewCopyOptions = ViewCopyOptions.Duplicate;
    private bool _dependentCropView = true;
    private bool _dependentCropRegionVisible = true;
    private bool _dependentAnnotationCrop = true;

    private string _viewNamePrefix = string.Empty;
    private string _viewNameSuffix = string.Empty;

    /// <summary>
    /// The view, schedule and legend sections all start with their common-numbering flag true.
    /// Their remaining per-section numbering fields start at their type defaults.
    /// </summary>
    private bool _viewUseCommonNumberingSettings = true;
    private bool _viewResetTemporaryView;

    private string _selectedViewTemplate = string.Empty;

    private bool _offsetViewRange;
    private bool _offsetViewDepth;
    private int _viewRangeOrDepthOffsetValue;
    /// <summary>
    /// The offset sign starts as "+", the second entry of OffsetSigns. The
    /// ViewRangeOrDepthOffsetSign getter falls back to this same text whenever the stored value is
    /// empty or not in that list.
    /// </summary>
    private string _viewRangeOrDepthOffsetSign = "+";

    private string _scheduleNamePrefix = string.Empty;
    private string _scheduleNameSuffix = string.Empty;
    private bool _scheduleUseCommonNumberingSettings = true;

    private string _legendNamePrefix = string.Empty;
    private string _legendNameSuffix = string.Empty;
    private bool _legendUseCommonNumberingSettings = true;
    private bool _legendResetTemporaryView;

    /// <summary>
    /// These shadow fields hold the last value requested through the four gated setters, including
    /// when the limited mode forced the visible field to false. They are private, so XmlSerializer
    /// does not write them, and they last only as long as this instance. On a fresh instance they
    /// are false.
    /// </summary>
    private bool _restricted_copyWithViews;
    private bool _restricted_createScheduleCopy;
    private bool _restricted_createLegendCopy;
    private bool _restricted_copySheetsParametersValues;

    /// <summary>
    /// The owner window for the limited-mode message dialog, kept out of XML. While it is null, as
    /// on a freshly constructed instance or a copy from Clone, the gated setters still force false
    /// and still notify, but they show no message.
    /// </summary>
    [XmlIgnore]
    public MainWindow MainWindow { get; set; }

    /// <summary>
    /// By default XmlSerializer names each element after its property, so renaming any persisted
    /// property in this class changes the stored format.
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            // Equality guard: assigning the current value raises no notification, so a binding
            // that writes back an unchanged value causes no extra PropertyChanged. Each plain
            // setter below repeats this guard, assign and notify pattern.
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This is one of four gated options, together with CreateScheduleCopy, CreateLegendCopy and
    /// CopySheetsParametersValues. The getter returns only the visible field. The setter also
    /// records each request in a shadow field for RestoreRestrictedModeOptions.
    /// </summary>
    public bool CopyWithViews
    {
        get => _copyWithViews;
        set
        {
            // The guard compares with the visible field, not the shadow. In the limited mode the
            // visible field stays false, so every later request for true passes the guard again,
            // records the shadow again and shows the message again.
            if (_copyWithViews == value)
                return;
            // The shadow is updated before the mode check, so it keeps the requested value even
            // when the visible field ends up false.
            _restricted_copyWithViews = value;
            // Only a request for true is blocked; false is accepted in either mode. Example: in
            // the limited mode with value true, _copyWithViews stays false,
            // _restricted_copyWithViews becomes true, and the message is shown if MainWindow is
            // set.
            if (!Command.IsFullVersion && value)
            {
                _copyWithViews = false;
                // Without an owner window the refusal is silent. The notification below still
                // fires.
                if (MainWindow != null)
                    ModPlusStyle.Controls.Dialogs.DialogManager.ShowMessageAsync(MainWindow, ModPlusAPI.Language.GetItem("h24"));
            }
            else
                _copyWithViews = value;

            // Raised in both branches, including when the request was refused. A bound control
            // then re-reads the getter, sees false and drops the value the user tried to set.
            OnPropertyChanged();
        }
    }

    public bool DuplicateLegends
    {
        get => _duplicateLegends;
        set
        {
            if (_duplicateLegends == value)
                return;
            _duplicateLegends = value;
            OnPropertyChanged();
        }
    }

    public bool DuplicateSchedule
    {
        get => _duplicateSchedule;
        set
        {
            if (_duplicateSchedule == value)
                return;
            _duplicateSchedule = value;
            OnPropertyChanged();
        }
    }

    public bool DuplicateTextNotes
    {
        get => _duplicateTextNotes;
        set
        {
            if (_duplicateTextNotes == value)
                return;
            _duplicateTextNotes = value;
            OnPropertyChanged();
        }
    }

    public bool DuplicateRasterImages
    {
        get => _duplicateRasterImages;
        set
        {
            if (_duplicateRasterImages == value)
                return;
            _duplicateRasterImages = value;
            OnPropertyChanged();
        }
    }

    public bool DuplicateGenericAnnotations
    {
        get => _duplicateGenericAnnotations;
        set
        {
            if (_duplicateGenericAnnotations == value)
                return;
            _duplicateGenericAnnotations = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gated the same way as CopyWithViews. A true request in the limited mode is remembered in
    /// _restricted_createScheduleCopy, the visible value stays false, and the message appears only
    /// when MainWindow is set.
    /// </summary>
    public bool CreateScheduleCopy
    {
        get => _createScheduleCopy;
        set
        {
            if (_createScheduleCopy == value)
                return;
            _restricted_createScheduleCopy = value;
            // As in CopyWithViews, false always passes this check, so clearing the option never
            // shows the message.
            if (!Command.IsFullVersion && value)
            {
                _createScheduleCopy = false;
                if (MainWindow != null)
                    ModPlusStyle.Controls.Dialogs.DialogManager.ShowMessageAsync(MainWindow, ModPlusAPI.Language.GetItem("h24"));
            }
            else
                _createScheduleCopy = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gated the same way as CopyWithViews, with its own shadow field _restricted_createLegendCopy
    /// that RestoreRestrictedModeOptions reads back.
    /// </summary>
    public bool CreateLegendCopy
    {
        get => _createLegendCopy;
        set
        {
            if (_createLegendCopy == value)
                return;
            _restricted_createLegendCopy = value;
            if (!Command.IsFullVersion && value)
            {
                _createLegendCopy = false;
                if (MainWindow != null)
                    ModPlusStyle.Controls.Dialogs.DialogManager.ShowMessageAsync(MainWindow, ModPlusAPI.Language.GetItem("h24"));
            }
            else
                _createLegendCopy = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The main numbering position for new sheet names. The setter stores any value without a range
    /// check, and Clone copies it.
    /// </summary>
    public NumberingPosition CreateSheetNameAddPosition
    {
        get => _createSheetNameAddPosition;
        set
        {
            if (_createSheetNameAddPosition == value)
                return;
            _createSheetNameAddPosition = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Together with CreateSheetNameAddPosition, these settings form the main numbering group. The
    /// view, schedule and legend sections each repeat all five under their own prefix, and the
    /// sheet-collection section repeats all but NotUseNumeric. Each section keeps its own fields,
    /// so changing one section never changes another.
    /// </summary>
    public bool NotUseNumeric
    {
        get => _notUseNumeric;
        set
        {
            if (_notUseNumeric == value)
                return;
            _notUseNumeric = value;
            OnPropertyChanged();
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
            OnPropertyChanged();
        }
    }

    public NumberingSeparator NumberingSeparator
    {
        get => _numberingSeparator;
        set
        {
            if (_numberingSeparator == value)
                return;
            _numberingSeparator = value;
            OnPropertyChanged();
        }
    }

    private bool _tryFindExistingNumbering;

    public bool TryFindExistingNumbering
    {
        get => _tryFindExistingNumbering;
        set
        {
            if (_tryFindExistingNumbering == value)
                return;
            _tryFindExistingNumbering = value;
            OnPropertyChanged();
        }
    }

    private bool _openNewSheets;

    public bool OpenNewSheets
    {
        get => _openNewSheets;
        set
        {
            if (_openNewSheets == value)
                return;
            _openNewSheets = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Auto-property with no change notification, so bound controls are not told when code changes
    /// it. It is still serialized and copied by Clone.
    /// </summary>
    public bool LeaveWindowOpen { get; set; }

    /// <summary>
    /// Always returns true and is excluded from XML, so it is never stored per configuration.
    /// </summary>
    [XmlIgnore]
    public bool IsAvailableSheetCollection => true;

    private ChangeSheetCollection _changeSheetCollection;

    public ChangeSheetCollection ChangeSheetCollection
    {
        get => _changeSheetCollection;
        set
        {
            // When the value is unchanged, the two derived mode flags below are not re-announced
            // either.
            if (_changeSheetCollection == value)
                return;
            _changeSheetCollection = value;
            OnPropertyChanged();
            // The two mode flags are computed from this property and have no setters, so they are
            // announced here; without this, bindings would keep stale values. Example: switching
            // from Distribute to PutInOne makes IsSheetCollectionDistributeMode read false and
            // IsSheetCollectionPutInOneMode read true, both notified in this one assignment.
            OnPropertyChanged(nameof(IsSheetCollectionDistributeMode));
            OnPropertyChanged(nameof(IsSheetCollectionPutInOneMode));
        }
    }

    /// <summary>
    /// Recomputed on each read and kept out of XML. When ChangeSheetCollection is any value other
    /// than Distribute or PutInOne, both flags read false.
    /// </summary>
    [XmlIgnore]
    public bool IsSheetCollectionDistributeMode => ChangeSheetCollection == ChangeSheetCollection.Distribute;

    [XmlIgnore]
    public bool IsSheetCollectionPutInOneMode => ChangeSheetCollection == ChangeSheetCollection.PutInOne;

    /// <summary>
    /// The sheet-collection numbering settings mirror the main group but live in separate fields,
    /// so they start at their own defaults rather than copying the main values.
    /// </summary>
    private bool _sheetCollectionSeparateNumbering;

    public bool SheetCollectionSeparateNumbering
    {
        get => _sheetCollectionSeparateNumbering;
        set
        {
            if (_sheetCollectionSeparateNumbering == value)
                return;
            _sheetCollectionSeparateNumbering = value;
            OnPropertyChanged();
        }
    }

    private NumberingSeparator _sheetCollectionNumberingSeparator;

    public NumberingSeparator SheetCollectionNumberingSeparator
    {
        get => _sheetCollectionNumberingSeparator;
        set
        {
            if (_sheetCollectionNumberingSeparator == value)
                return;
            _sheetCollectionNumberingSeparator = value;
            OnPropertyChanged();
        }
    }

    private bool _sheetCollectionTryFindExistingNumbering;

    public bool SheetCollectionTryFindExistingNumbering
    {
        get => _sheetCollectionTryFindExistingNumbering;
        set
        {
            if (_sheetCollectionTryFindExistingNumbering == value)
                return;
            _sheetCollectionTryFindExistingNumbering = value;
            OnPropertyChanged();
        }
    }

    private NumberingPosition _sheetCollectionCreateSheetNameAddPosition;

    public NumberingPosition SheetCollectionCreateSheetNameAddPosition
    {
        get => _sheetCollectionCreateSheetNameAddPosition;
        set
        {
            if (_sheetCollectionCreateSheetNameAddPosition == value)
                return;
            _sheetCollectionCreateSheetNameAddPosition = value;
            OnPropertyChanged();
        }
    }

    public string SheetCollectionPrefix
    {
        get => _sheetCollectionPrefix;
        set
        {
            if (_sheetCollectionPrefix == value)
                return;
            _sheetCollectionPrefix = value;
            OnPropertyChanged();
        }
    }

    public string SheetCollectionSuffix
    {
        get => _sheetCollectionSuffix;
        set
        {
            if (_sheetCollectionSuffix == value)
                return;
            _sheetCollectionSuffix = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The list properties start as empty collections. Their setters raise no notification, so
    /// replacing a whole list is not announced to bindings; only changes inside a list reach the
    /// UI, through ObservableCollection's own events.
    /// </summary>
    public ObservableCollection<FindAndReplace> SheetCollectionFindAndReplaceItems { get; set; } = new();

    private ObservableCollection<string> _sheetCollectionNames;

    /// <summary>
    /// A runtime list kept out of XML and not copied by Clone. It has no initializer, so it stays
    /// null until something assigns it.
    /// </summary>
    [XmlIgnore]
    public ObservableCollection<string> SheetCollectionNames
    {
        get => _sheetCollectionNames;
        set
        {
            if (_sheetCollectionNames == value)
                return;
            _sheetCollectionNames = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Persisted and copied, unlike SheetCollectionNames, so a stored selection survives even when
    /// the runtime list is null or lacks that name. Nothing here checks that the name is in the
    /// list.
    /// </summary>
    public string SelectedSheetCollectionName
    {
        get => _selectedSheetCollectionName;
        set
        {
            if (_selectedSheetCollectionName == value)
                return;
            _selectedSheetCollectionName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gated the same way as CopyWithViews, with its own shadow field
    /// _restricted_copySheetsParametersValues.
    /// </summary>
    public bool CopySheetsParametersValues
    {
        get => _copySheetsParametersValues;
        set
        {
            if (_copySheetsParametersValues == value)
                return;
            _restricted_copySheetsParametersValues = value;
            if (!Command.IsFullVersion && value)
            {
                _copySheetsParametersValues = false;
                if (MainWindow != null)
                    ModPlusStyle.Controls.Dialogs.DialogManager.ShowMessageAsync(MainWindow, ModPlusAPI.Language.GetItem("h24"));
            }
            else
                _copySheetsParametersValues = value;

            OnPropertyChanged();
        }
    }

    public string SelectedTitleBlockName
    {
        get => _selectedTitleBlockName;
        set
        {
            if (_selectedTitleBlockName == value)
                return;
            _selectedTitleBlockName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Not gated by the full-version check, unlike CopySheetsParametersValues above, so it takes
    /// true in either mode.
    /// </summary>
    public bool CopyTitleBlockParameterValues
    {
        get => _copyTitleBlockParameterValues;
        set
        {
            if (_copyTitleBlockParameterValues == value)
                return;
            _copyTitleBlockParameterValues = value;
            OnPropertyChanged();
        }
    }

    public string SheetNumberPrefix
    {
        get => _sheetNumberPrefix;
        set
        {
            if (_sheetNumberPrefix == value)
                return;
            _sheetNumberPrefix = value;
            OnPropertyChanged();
        }
    }

    public string SheetNumberSuffix
    {
        get => _sheetNumberSuffix;
        set
        {
            if (_sheetNumberSuffix == value)
                return;
            _sheetNumberSuffix = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The find-and-replace rules for sheet numbers are kept apart from the sheet-name rules below.
    /// Clone rebuilds each of these lists separately.
    /// </summary>
    public ObservableCollection<FindAndReplace> SheetNumberFindAndReplaceItems { get; set; } = new();

    public string SheetNamePrefix
    {
        get => _sheetNamePrefix;
        set
        {
            if (_sheetNamePrefix == value)
                return;
            _sheetNamePrefix = value;
            OnPropertyChanged();
        }
    }

    public string SheetNameSuffix
    {
        get => _sheetNameSuffix;
        set
        {
            if (_sheetNameSuffix == value)
                return;
            _sheetNameSuffix = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<FindAndReplace> SheetNameFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<StringIncrementData> SheetNameIcrementDataItems { get; set; } = new();

    /// <summary>
    /// Sheet parameter rules come in three lists: find-and-replace, increment and clear. The view,
    /// schedule and legend sections repeat this layout with their own item lists.
    /// </summary>
    public ObservableCollection<FindAndReplaceParameter> SheetParameterFindAndReplaceParameterItems { get; set; } = new();

    public ObservableCollection<IncrementParameter> SheetParameterIncrementParameterItems { get; set; } = new();

    public ObservableCollection<ClearParameter> SheetParameterClearParameterValueItems { get; set; } = new();

    public ViewCopyOptions ViewCopyOptions
    {
        get => _viewCopyOptions;
        set
        {
            if (_viewCopyOptions == value)
                return;
            _viewCopyOptions = value;
            OnPropertyChanged();
            // Announces the derived visibility flag too, since it has no setter of its own.
            // Example: switching from Duplicate to AsDependent makes IsVisibleDependedViewSettings
            // read true.
            OnPropertyChanged(nameof(IsVisibleDependedViewSettings));
        }
    }

    /// <summary>
    /// Recomputed on each read from ViewCopyOptions and kept out of XML.
    /// </summary>
    [XmlIgnore]
    public bool IsVisibleDependedViewSettings => ViewCopyOptions == ViewCopyOptions.AsDependent;

    /// <summary>
    /// The dependent-view flags are plain settings. Their only link to ViewCopyOptions is the
    /// visibility flag above, so they keep their values while hidden.
    /// </summary>
    public bool DependentCropView
    {
        get => _dependentCropView;
        set
        {
            if (_dependentCropView == value)
                return;
            _dependentCropView = value;
            OnPropertyChanged();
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
            OnPropertyChanged();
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
            OnPropertyChanged();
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
            OnPropertyChanged();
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
            OnPropertyChanged();
        }
    }

    public ObservableCollection<FindAndReplace> ViewNameFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<FindAndReplaceParameter> ViewParameterFindAndReplaceParameterItems { get; set; } = new();

    public ObservableCollection<IncrementParameter> ViewParameterIncrementParameterItems { get; set; } = new();

    public ObservableCollection<ClearParameter> ViewParameterClearParameterValueItems { get; set; } = new();

    /// <summary>
    /// The view numbering settings start from their own defaults, not from the main numbering
    /// group, and Clone copies each of them separately.
    /// </summary>
    public bool ViewUseCommonNumberingSettings
    {
        get => _viewUseCommonNumberingSettings;
        set
        {
            if (_viewUseCommonNumberingSettings == value)
                return;
            _viewUseCommonNumberingSettings = value;
            OnPropertyChanged();
        }
    }

    private NumberingPosition _viewCreateSheetNameAddPosition;

    public NumberingPosition ViewCreateSheetNameAddPosition
    {
        get => _viewCreateSheetNameAddPosition;
        set
        {
            if (_viewCreateSheetNameAddPosition == value)
                return;
            _viewCreateSheetNameAddPosition = value;
            OnPropertyChanged();
        }
    }

    private bool _viewNotUseNumeric;

    public bool ViewNotUseNumeric
    {
        get => _viewNotUseNumeric;
        set
        {
            if (_viewNotUseNumeric == value)
                return;
            _viewNotUseNumeric = value;
            OnPropertyChanged();
        }
    }

    private bool _viewSeparateNumbering;

    public bool ViewSeparateNumbering
    {
        get => _viewSeparateNumbering;
        set
        {
            if (_viewSeparateNumbering == value)
                return;
            _viewSeparateNumbering = value;
            OnPropertyChanged();
        }
    }

    private NumberingSeparator _viewNumberingSeparator;

    public NumberingSeparator ViewNumberingSeparator
    {
        get => _viewNumberingSeparator;
        set
        {
            if (_viewNumberingSeparator == value)
                return;
            _viewNumberingSeparator = value;
            OnPropertyChanged();
        }
    }

    private bool _viewTryFindExistingNumbering;

    public bool ViewTryFindExistingNumbering
    {
        get => _viewTryFindExistingNumbering;
        set
        {
            if (_viewTryFindExistingNumbering == value)
                return;
            _viewTryFindExistingNumbering = value;
            OnPropertyChanged();
        }
    }

    public bool ViewResetTemporaryView
    {
        get => _viewResetTemporaryView;
        set
        {
            if (_viewResetTemporaryView == value)
                return;
            _viewResetTemporaryView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts empty. The setter stores any text and does not check it against existing templates.
    /// </summary>
    public string SelectedViewTemplate
    {
        get => _selectedViewTemplate;
        set
        {
            if (_selectedViewTemplate == value)
                return;
            _selectedViewTemplate = value;
            OnPropertyChanged();
        }
    }

    private bool _isCopyForNextLevel;

    public bool IsCopyForNextLevel
    {
        get => _isCopyForNextLevel;
        set
        {
            if (_isCopyForNextLevel == value)
                return;
            _isCopyForNextLevel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The range offset and the depth offset are two independent flags that share one value and one
    /// sign below. Nothing here stops both from being true at once.
    /// </summary>
    public bool OffsetViewRange
    {
        get => _offsetViewRange;
        set
        {
            if (_offsetViewRange == value)
                return;
            _offsetViewRange = value;
            OnPropertyChanged();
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
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stored as an int with no range check; its direction is kept separately in
    /// ViewRangeOrDepthOffsetSign.
    /// </summary>
    public int ViewRangeOrDepthOffsetValue
    {
        get => _viewRangeOrDepthOffsetValue;
        set
        {
            if (_viewRangeOrDepthOffsetValue == value)
                return;
            _viewRangeOrDepthOffsetValue = value;
            OnPropertyChanged();
        }
    }

    public string ViewRangeOrDepthOffsetSign
    {
        get
        {
            // Repairs the field on read: null, empty, or any text not in OffsetSigns falls back to
            // "+". Example: a stored "x" reads as "+", and the field now holds "+", so later reads
            // skip the repair.
            if (string.IsNullOrEmpty(_viewRangeOrDepthOffsetSign) || !OffsetSigns.Contains(_viewRangeOrDepthOffsetSign))
                _viewRangeOrDepthOffsetSign = "+";

            // The repair above raises no PropertyChanged, so a bound control learns of it only on
            // its next read.
            return _viewRangeOrDepthOffsetSign;
        }
        set
        {
            // The setter accepts any string and notifies with it. Validation happens only in the
            // getter, so setting "x" raises a change but the property then reads "+".
            if (_viewRangeOrDepthOffsetSign == value)
                return;
            _viewRangeOrDepthOffsetSign = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Kept out of XML. The collection expression builds a new two-element array on each read, so
    /// the getter's Contains check always runs against "-" and "+".
    /// </summary>
    [XmlIgnore]
    public string[] OffsetSigns => ["-", "+"];

    /// <summary>
    /// The schedule naming and numbering settings follow the same pattern as the view section.
    /// ScheduleUseCommonNumberingSettings starts true and the per-schedule numbering fields start
    /// at their type defaults.
    /// </summary>
    public string ScheduleNamePrefix
    {
        get => _scheduleNamePrefix;
        set
        {
            if (_scheduleNamePrefix == value)
                return;
            _scheduleNamePrefix = value;
            OnPropertyChanged();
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
            OnPropertyChanged();
        }
    }

    public ObservableCollection<FindAndReplace> ScheduleNameFindAndReplaceItems { get; set; } = new();

    public bool ScheduleUseCommonNumberingSettings
    {
        get => _scheduleUseCommonNumberingSettings;
        set
        {
            if (_scheduleUseCommonNumberingSettings == value)
                return;
            _scheduleUseCommonNumberingSettings = value;
            OnPropertyChanged();
        }
    }

    private NumberingPosition _scheduleCreateSheetNameAddPosition;

    public NumberingPosition ScheduleCreateSheetNameAddPosition
    {
        get => _scheduleCreateSheetNameAddPosition;
        set
        {
            if (_scheduleCreateSheetNameAddPosition == value)
                return;
            _scheduleCreateSheetNameAddPosition = value;
            OnPropertyChanged();
        }
    }

    private bool _scheduleNotUseNumeric;

    public bool ScheduleNotUseNumeric
    {
        get => _scheduleNotUseNumeric;
        set
        {
            if (_scheduleNotUseNumeric == value)
                return;
            _scheduleNotUseNumeric = value;
            OnPropertyChanged();
        }
    }

    private bool _scheduleSeparateNumbering;

    public bool ScheduleSeparateNumbering
    {
        get => _scheduleSeparateNumbering;
        set
        {
            if (_scheduleSeparateNumbering == value)
                return;
            _scheduleSeparateNumbering = value;
            OnPropertyChanged();
        }
    }

    private NumberingSeparator _scheduleNumberingSeparator;

    public NumberingSeparator ScheduleNumberingSeparator
    {
        get => _scheduleNumberingSeparator;
        set
        {
            if (_scheduleNumberingSeparator == value)
                return;
            _scheduleNumberingSeparator = value;
            OnPropertyChanged();
        }
    }

    private bool _scheduleTryFindExistingNumbering;

    public bool ScheduleTryFindExistingNumbering
    {
        get => _scheduleTryFindExistingNumbering;
        set
        {
            if (_scheduleTryFindExistingNumbering == value)
                return;
            _scheduleTryFindExistingNumbering = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Schedules also carry filter find-and-replace rules, filter increment data and header
    /// find-and-replace rules, which the view and legend sections lack.
    /// </summary>
    public ObservableCollection<FindAndReplace> ScheduleFiltersFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<ScheduleFilterIncrementData> ScheduleFilterIncrementDataItems { get; set; } = new();

    public ObservableCollection<FindAndReplace> ScheduleHeadersFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<FindAndReplaceParameter> ScheduleParameterFindAndReplaceParameterItems { get; set; } = new();

    public ObservableCollection<IncrementParameter> ScheduleParameterIncrementParameterItems { get; set; } = new();

    public ObservableCollection<ClearParameter> ScheduleParameterClearParameterValueItems { get; set; } = new();

    /// <summary>
    /// The legend naming settings are separate from the view and schedule ones. Each section keeps
    /// its own prefix, suffix and rule lists.
    /// </summary>
    public string LegendNamePrefix
    {
        get => _legendNamePrefix;
        set
        {
            if (_legendNamePrefix == value)
                return;
            _legendNamePrefix = value;
            OnPropertyChanged();
        }
    }

    public string LegendNameSuffix
    {
        get => _legendNameSuffix;
        set
        {
            if (_legendNameSuffix == value)
                return;
            _legendNameSuffix = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<FindAndReplace> LegendNameFindAndReplaceItems { get; set; } = new();

    public ObservableCollection<FindAndReplaceParameter> LegendParameterFindAndReplaceParameterItems { get; set; } = new();

    public ObservableCollection<IncrementParameter> LegendParameterIncrementParameterItems { get; set; } = new();

    public ObservableCollection<ClearParameter> LegendParameterClearParameterValueItems { get; set; } = new();

    public bool LegendUseCommonNumberingSettings
    {
        get => _legendUseCommonNumberingSettings;
        set
        {
            if (_legendUseCommonNumberingSettings == value)
                return;
            _legendUseCommonNumberingSettings = value;
            OnPropertyChanged();
        }
    }

    private NumberingPosition _legendCreateSheetNameAddPosition;

    public NumberingPosition LegendCreateSheetNameAddPosition
    {
        get => _legendCreateSheetNameAddPosition;
        set
        {
            if (_legendCreateSheetNameAddPosition == value)
                return;
            _legendCreateSheetNameAddPosition = value;
            OnPropertyChanged();
        }
    }

    private bool _legendNotUseNumeric;

    public bool LegendNotUseNumeric
    {
        get => _legendNotUseNumeric;
        set
        {
            if (_legendNotUseNumeric == value)
                return;
            _legendNotUseNumeric = value;
            OnPropertyChanged();
        }
    }

    private bool _legendSeparateNumbering;

    public bool LegendSeparateNumbering
    {
        get => _legendSeparateNumbering;
        set
        {
            if (_legendSeparateNumbering == value)
                return;
            _legendSeparateNumbering = value;
            OnPropertyChanged();
        }
    }

    private NumberingSeparator _legendNumberingSeparator;

    public NumberingSeparator LegendNumberingSeparator
    {
        get => _legendNumberingSeparator;
        set
        {
            if (_legendNumberingSeparator == value)
                return;
            _legendNumberingSeparator = value;
            OnPropertyChanged();
        }
    }

    private bool _legendTryFindExistingNumbering;

    public bool LegendTryFindExistingNumbering
    {
        get => _legendTryFindExistingNumbering;
        set
        {
            if (_legendTryFindExistingNumbering == value)
                return;
            _legendTryFindExistingNumbering = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The legend and view sections each have their own reset flag; the schedule section has none.
    /// </summary>
    public bool LegendResetTemporaryView
    {
        get => _legendResetTemporaryView;
        set
        {
            if (_legendResetTemporaryView == value)
                return;
            _legendResetTemporaryView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Text-note rules have only a find-and-replace list, with no prefix, suffix or numbering
    /// settings.
    /// </summary>
    public ObservableCollection<FindAndReplace> TextNoteFindAndReplaceItems { get; set; } = new();

    /// <summary>
    /// Builds the copy with an object initializer, so each value goes through the new instance's
    /// public setters: the equality guards, notifications and full-version gate all run again.
    /// Gated options are read through their getters, so in the limited mode they arrive as false,
    /// the guard returns early, and the copy's shadow fields stay false instead of holding the
    /// original's remembered requests. The offset sign is also read through its repairing getter.
    /// </summary>
    public Configuration Clone()
    {
        // MainWindow and SheetCollectionNames are not assigned, so the copy starts with both null
        // and the gate never shows a message here. Each list becomes a new ObservableCollection
        // filled with its items' own Clone results. Select throws ArgumentNullException if any
        // source list property has been set to null.
        return new Configuration
        {
            Name = Name,
            CopyWithViews = CopyWithViews,
            DuplicateLegends = DuplicateLegends,
            DuplicateSchedule = DuplicateSchedule,
            DuplicateTextNotes = DuplicateTextNotes,
            DuplicateRasterImages = DuplicateRasterImages,
            DuplicateGenericAnnotations = DuplicateGenericAnnotations,
            CreateScheduleCopy = CreateScheduleCopy,
            CreateLegendCopy = CreateLegendCopy,
            CreateSheetNameAddPosition = CreateSheetNameAddPosition,

            NotUseNumeric = NotUseNumeric,
            SeparateNumbering = SeparateNumbering,
            NumberingSeparator = NumberingSeparator,
            TryFindExistingNumbering = TryFindExistingNumbering,
            OpenNewSheets = OpenNewSheets,
            LeaveWindowOpen = LeaveWindowOpen,

            ChangeSheetCollection = ChangeSheetCollection,
            SheetCollectionSeparateNumbering = SheetCollectionSeparateNumbering,
            SheetCollectionNumberingSeparator = SheetCollectionNumberingSeparator,
            SheetCollectionTryFindExistingNumbering = SheetCollectionTryFindExistingNumbering,

            SheetCollectionFindAndReplaceItems = new ObservableCollection<FindAndReplace>(SheetCollectionFindAndReplaceItems.Select(i => i.Clone())),
            SheetCollectionCreateSheetNameAddPosition = SheetCollectionCreateSheetNameAddPosition,
            SheetCollectionPrefix = SheetCollectionPrefix,
            SheetCollectionSuffix = SheetCollectionSuffix,
            SelectedSheetCollectionName = SelectedSheetCollectionName,

            CopySheetsParametersValues = CopySheetsParametersValues,
            SelectedTitleBlockName = SelectedTitleBlockName,
            CopyTitleBlockParameterValues = CopyTitleBlockParameterValues,
            SheetNumberPrefix = SheetNumberPrefix,
            SheetNumberSuffix = SheetNumberSuffix,
            SheetNamePrefix = SheetNamePrefix,
            SheetNameSuffix = SheetNameSuffix,

            SheetNumberFindAndReplaceItems = new ObservableCollection<FindAndReplace>(SheetNumberFindAndReplaceItems.Select(i => i.Clone())),
            SheetNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(SheetNameFindAndReplaceItems.Select(i => i.Clone())),
            SheetNameIcrementDataItems = new ObservableCollection<StringIncrementData>(SheetNameIcrementDataItems.Select(i => i.Clone())),
            SheetParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(SheetParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
            SheetParameterIncrementParameterItems = new ObservableCollection<IncrementParameter>(SheetParameterIncrementParameterItems.Select(i => i.Clone())),
            SheetParameterClearParameterValueItems = new ObservableCollection<ClearParameter>(SheetParameterClearParameterValueItems.Select(i => i.Clone())),

            ViewCopyOptions = ViewCopyOptions,
            DependentCropView = DependentCropView,
            DependentCropRegionVisible = DependentCropRegionVisible,
            DependentAnnotationCrop = DependentAnnotationCrop,
            ViewNamePrefix = ViewNamePrefix,
            ViewNameSuffix = ViewNameSuffix,
            ViewUseCommonNumberingSettings = ViewUseCommonNumberingSettings,
            ViewCreateSheetNameAddPosition = ViewCreateSheetNameAddPosition,
            ViewNotUseNumeric = ViewNotUseNumeric,
            ViewSeparateNumbering = ViewSeparateNumbering,
            ViewNumberingSeparator = ViewNumberingSeparator,
            ViewTryFindExistingNumbering = ViewTryFindExistingNumbering,
            ViewNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ViewNameFindAndReplaceItems.Select(i => i.Clone())),
            ViewParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(ViewParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
            ViewParameterIncrementParameterItems = new ObservableCollection<IncrementParameter>(ViewParameterIncrementParameterItems.Select(i => i.Clone())),
            ViewParameterClearParameterValueItems = new ObservableCollection<ClearParameter>(ViewParameterClearParameterValueItems.Select(i => i.Clone())),
            ViewResetTemporaryView = ViewResetTemporaryView,
            SelectedViewTemplate = SelectedViewTemplate,

            OffsetViewRange = OffsetViewRange,
            OffsetViewDepth = OffsetViewDepth,
            ViewRangeOrDepthOffsetValue = ViewRangeOrDepthOffsetValue,
            ViewRangeOrDepthOffsetSign = ViewRangeOrDepthOffsetSign,
            IsCopyForNextLevel = IsCopyForNextLevel,

            ScheduleNamePrefix = ScheduleNamePrefix,
            ScheduleNameSuffix = ScheduleNameSuffix,
            ScheduleUseCommonNumberingSettings = ScheduleUseCommonNumberingSettings,
            ScheduleCreateSheetNameAddPosition = ScheduleCreateSheetNameAddPosition,
            ScheduleNotUseNumeric = ScheduleNotUseNumeric,
            ScheduleSeparateNumbering = ScheduleSeparateNumbering,
            ScheduleNumberingSeparator = ScheduleNumberingSeparator,
            ScheduleTryFindExistingNumbering = ScheduleTryFindExistingNumbering,
            ScheduleNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleNameFindAndReplaceItems.Select(i => i.Clone())),
            ScheduleFiltersFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleFiltersFindAndReplaceItems.Select(i => i.Clone())),
            ScheduleFilterIncrementDataItems = new ObservableCollection<ScheduleFilterIncrementData>(ScheduleFilterIncrementDataItems.Select(i => i.Clone())),
            ScheduleHeadersFindAndReplaceItems = new ObservableCollection<FindAndReplace>(ScheduleHeadersFindAndReplaceItems.Select(i => i.Clone())),
            ScheduleParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(ScheduleParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
            ScheduleParameterIncrementParameterItems = new ObservableCollection<IncrementParameter>(ScheduleParameterIncrementParameterItems.Select(i => i.Clone())),
            ScheduleParameterClearParameterValueItems = new ObservableCollection<ClearParameter>(ScheduleParameterClearParameterValueItems.Select(i => i.Clone())),

            LegendNamePrefix = LegendNamePrefix,
            LegendNameSuffix = LegendNameSuffix,
            LegendUseCommonNumberingSettings = LegendUseCommonNumberingSettings,
            LegendCreateSheetNameAddPosition = LegendCreateSheetNameAddPosition,
            LegendNotUseNumeric = LegendNotUseNumeric,
            LegendSeparateNumbering = LegendSeparateNumbering,
            LegendNumberingSeparator = LegendNumberingSeparator,
            LegendTryFindExistingNumbering = LegendTryFindExistingNumbering,
            LegendResetTemporaryView = LegendResetTemporaryView,
            LegendNameFindAndReplaceItems = new ObservableCollection<FindAndReplace>(LegendNameFindAndReplaceItems.Select(i => i.Clone())),
            LegendParameterFindAndReplaceParameterItems = new ObservableCollection<FindAndReplaceParameter>(LegendParameterFindAndReplaceParameterItems.Select(i => i.Clone())),
            LegendParameterIncrementParameterItems = new ObservableCollection<IncrementParameter>(LegendParameterIncrementParameterItems.Select(i => i.Clone())),
            LegendParameterClearParameterValueItems = new ObservableCollection<ClearParameter>(LegendParameterClearParameterValueItems.Select(i => i.Clone())),

            TextNoteFindAndReplaceItems = new ObservableCollection<FindAndReplace>(TextNoteFindAndReplaceItems.Select(i => i.Clone()))
        };
    }

    /// <summary>
    /// Восстановляет в значение из последней сохраненной конфигурации недоступные в демо-версии параметры
    /// </summary>
    public void RestoreRestrictedModeOptions()
    {
        // Writes the shadow values straight into the backing fields. This bypasses the gate and
        // raises no PropertyChanged, so bound controls keep the old display until they re-read.
        // Example: in the limited mode, a setter call asked for CopyWithViews true and stored
        // false with shadow true; after this call CopyWithViews returns true. On an instance whose
        // gated setters never ran, all four options become false.
        _copyWithViews = _restricted_copyWithViews;
        _createScheduleCopy = _restricted_createScheduleCopy;
        _createLegendCopy = _restricted_createLegendCopy;
        _copySheetsParametersValues = _restricted_copySheetsParametersValues;
    }
}
