using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using RenbeRia.Enums;
using RenbeRia.View.Internal;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using Language = ModPlusAPI.Language;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using RelayCommand = ModPlusAPI.Mvvm.RelayCommand;

namespace RenbeRia.Models.Internal
{
    /// <summary>
    /// Parameters of active and inactive tab
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class TabsSettings : ObservableObject
    {
        private bool _sortByDocumentName;
        private bool _multiRow;
        private bool _eachDocumentOnNewRow;
        private ObservableCollection<ColorizeScheme> _colorizeSchemes;
        private int _selectedColorizeSettingsTabIndex;
        private ColorizeScheme _selectedColorizeScheme;
        private ColorizeScheme _familySelectedColorizeScheme;
        private int _inactiveBorderThickness;
        private int _familyInactiveBorderThickness;
        private int _activeBorderThickness;
        private int _familyActiveBorderThickness;
        private bool _colorizeByDocumentMask;
        private bool _familyColorizeByDocumentMask;
        private bool _colorizeByViewMask;
        private bool _familyColorizeByViewMask;
        private bool _activeTabContextMenu = true;
        private bool _showDocumentHeaders = true;
        private bool _colorizeTabs = true;
        private bool _useProjectSettingsForFamilyTabs = true;
        private int _colorizeTabsBorderThickness = 4;
        private int _familyColorizeTabsBorderThickness = 4;
        private TabColorizeZone _colorizeTabsZone = TabColorizeZone.Background;
        private TabColorizeZone _familyColorizeTabsZone = TabColorizeZone.Background;
        private bool _resizeActiveTab = true;
        private bool _familyResizeActiveTab = true;
        private int _inactiveTabsOpacity = 60;
        private int _familyInactiveTabsOpacity = 60;
        private SolidColorBrush _defaultInactiveTabBackground = (SolidColorBrush)new BrushConverter().ConvertFromString("#cccccc");
        private SolidColorBrush _defaultActiveTabBackground = Brushes.White;

        /// <summary>
        /// Язык интерфейса Revit (имена видов в масках)
        /// </summary>
        private static LanguageType RenbeRiaLanguageType =>
            ModPlus.UiApplication?.Application.Language ?? LanguageType.English_USA;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabsSettings"/> class.
        /// </summary>
        public TabsSettings()
        {
#pragma warning disable 0618
            IsEnabledColorizing = GetIsEnabledColorizing();
#pragma warning restore 0618
            ViewMaskNames = new List<string> { string.Empty };
            if (RenbeRiaLanguageType == LanguageType.Russian)
            {
                // all view names
                ViewMaskNames.AddRange(new[] { "План этажа", "План потолка", "План несущих конструкций", "План зонирования", "Разрез", "Фасад", "3D вид", "Чертежный вид", "Легенда", "Лист", "Спецификация" }.OrderBy(s => s));
            }
            else if (RenbeRiaLanguageType == LanguageType.German)
            {
                // all view names
                ViewMaskNames.AddRange(new[] { "Grundriss", "Deckenplan", "Tragwerksplan", "Flächenplan", "Schnitt", "Ansicht", "3D-Ansicht", "Zeichenansicht", "Legende", "Plan", "Bauteilliste" }.OrderBy(s => s));
            }
            else if (RenbeRiaLanguageType == LanguageType.Spanish)
            {
                // all view names
                ViewMaskNames.AddRange(new[] { "Plano de planta", "Plano de techo", "Plano estructural", "Plano de área", "Sección", "Alzado", "Vista 3D", "Vista de diseño", "Leyenda", "Plano", "Tabla de planificación" }.OrderBy(s => s));
            }
            else if (RenbeRiaLanguageType == LanguageType.Chinese_Simplified)
            {
                // all view names
                ViewMaskNames.AddRange(new[] { "楼层平面", "天花板平面", "结构平面", "面积平面", "剖面", "立面", "三维视图", "绘图视图", "图例", "图纸", "明细表" }.OrderBy(s => s));
            }
            else
            {
                // all view names
                ViewMaskNames.AddRange(new[] { "Floor Plan", "Reflected Ceiling Plan", "Structural Plan", "Area Plan", "Section", "Elevation", "3D View", "Drafting View", "Legend", "Sheet", "Schedule" }.OrderBy(s => s));
            }

            CustomColorizeSchemes = new List<string>();
            CustomColorizeSchemeTitleMasks = new List<string>();
            CustomColorizeSchemeViewTitleMasks = new List<string>();

            FamilyCustomColorizeSchemeTitleMasks = new List<string>();
            FamilyCustomColorizeSchemeViewTitleMasks = new List<string>();

            SwitchTabBackgroundBrushes();
        }

        #region Main settings

        /// <summary>
        /// Gets or sets a value indicating whether "Active tab context menu"
        /// </summary>
        public bool ActiveTabContextMenu
        {
            get => _activeTabContextMenu;
            set
            {
                if (_activeTabContextMenu == value)
                    return;
                _activeTabContextMenu = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Sort tabs by document name"
        /// </summary>
        public bool SortByDocumentName
        {
            get => _sortByDocumentName;

            set
            {
                if (_sortByDocumentName == value)
                    return;
                _sortByDocumentName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Multi rows in tabs"
        /// </summary>
        public bool MultiRow
        {
            get => _multiRow;

            set
            {
                if (_multiRow == value)
                    return;
                _multiRow = value;
                OnPropertyChanged();
                if (value == false)
                    EachDocumentOnNewRow = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Each document on new row in tabs"
        /// </summary>
        public bool EachDocumentOnNewRow
        {
            get => _eachDocumentOnNewRow;

            set
            {
                if (_eachDocumentOnNewRow == value)
                    return;
                _eachDocumentOnNewRow = value;
                OnPropertyChanged();
                if (value == false)
                    ShowDocumentHeaders = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Show document header"
        /// </summary>
        public bool ShowDocumentHeaders
        {
            get { return _showDocumentHeaders; }

            set
            {
                if (_showDocumentHeaders == value)
                    return;
                _showDocumentHeaders = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Is enabled colorizing"
        /// </summary>
        public bool IsEnabledColorizing { get; }

        /// <summary>
        /// Gets or sets a value indicating whether "Colorize tabs"
        /// </summary>
        public bool ColorizeTabs
        {
            get => _colorizeTabs;
            set
            {
                if (_colorizeTabs == value)
                    return;
                _colorizeTabs = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<ColorizeScheme> ColorizeSchemes
        {
            get
            {
                if (_colorizeSchemes is not null)
                    return _colorizeSchemes;

                // Load items
                _colorizeSchemes = new ObservableCollection<ColorizeScheme>();
                _colorizeSchemes.CollectionChanged += (_, args) =>
                {
                    if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        foreach (ColorizeScheme item in args.NewItems)
                        {
                            item.ColorChanged += (_, _) => RaiseColorizePreviewPropertiesChanged();
                        }
                    }
                };
                foreach (var scheme in GetColorSchemes())
                {
                    _colorizeSchemes.Add(scheme);
                }

                return _colorizeSchemes;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int SelectedColorizeSettingsTabIndex
        {
            get => _selectedColorizeSettingsTabIndex;
            set
            {
                if (_selectedColorizeSettingsTabIndex == value)
                    return;
                _selectedColorizeSettingsTabIndex = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ColorizeScheme SelectedColorizeScheme
        {
            get => _selectedColorizeScheme ??= ColorizeSchemes
                .FirstOrDefault(s => s.Name == SelectedColorizeSchemeName) ??
                ColorizeSchemes.FirstOrDefault();
            set
            {
                if (_selectedColorizeScheme == value)
                    return;
                _selectedColorizeScheme = value;
                if (value is not null) 
                    SelectedColorizeSchemeName = value.Name;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string SelectedColorizeSchemeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether "Use project settings for family tabs"
        /// </summary>
        public bool UseProjectSettingsForFamilyTabs
        {
            get => _useProjectSettingsForFamilyTabs;
            set
            {
                if (_useProjectSettingsForFamilyTabs == value)
                    return;
                _useProjectSettingsForFamilyTabs = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }


        #endregion

        #region Colorize settings

        [System.Xml.Serialization.XmlIgnore]
        public ColorizeScheme FamilySelectedColorizeScheme
        {
            get => _familySelectedColorizeScheme ??= ColorizeSchemes
                .FirstOrDefault(s => s.Name == FamilySelectedColorizeSchemeName) ??
                    ColorizeSchemes.FirstOrDefault();
            set
            {
                if (_familySelectedColorizeScheme == value)
                    return;
                _familySelectedColorizeScheme = value;
                if (value is not null) 
                    FamilySelectedColorizeSchemeName = value.Name;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string FamilySelectedColorizeSchemeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether "ZoneEnum colorize tabs"
        /// </summary>
        public TabColorizeZone ColorizeTabsZone
        {
            get => _colorizeTabsZone;
            set
            {
                if (_colorizeTabsZone == value)
                    return;

                _colorizeTabsZone = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledColorizeTabsBorderThickness));
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Zonecolorize family tabs"
        /// </summary>
        public TabColorizeZone FamilyColorizeTabsZone
        {
            get => _familyColorizeTabsZone;
            set
            {
                if (_familyColorizeTabsZone == value)
                    return;

                _familyColorizeTabsZone = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledFamilyColorizeTabsBorderThickness));
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public bool IsEnabledColorizeTabsBorderThickness =>
            ColorizeTabsZone != TabColorizeZone.Background;

        public bool IsEnabledFamilyColorizeTabsBorderThickness =>
            FamilyColorizeTabsZone != TabColorizeZone.Background;


        /// <summary>
        /// Gets or sets a value indicating whether "Colorize tabs border thickness"
        /// </summary>
        public int ColorizeTabsBorderThickness
        {
            get => _colorizeTabsBorderThickness;
            set
            {
                if (_colorizeTabsBorderThickness == value)
                    return;
                _colorizeTabsBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Family colorize tabs border thickness"
        /// </summary>
        public int FamilyColorizeTabsBorderThickness
        {
            get => _familyColorizeTabsBorderThickness;
            set
            {
                if (_familyColorizeTabsBorderThickness == value)
                    return;
                _familyColorizeTabsBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Inactive border thickness"
        /// </summary>
        public int InactiveBorderThickness
        {
            get => _inactiveBorderThickness;
            set
            {
                if (_inactiveBorderThickness == value)
                    return;
                _inactiveBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Inactive border thickness for family tabs"
        /// </summary>
        public int FamilyInactiveBorderThickness
        {
            get => _familyInactiveBorderThickness;
            set
            {
                if (_familyInactiveBorderThickness == value)
                    return;
                _familyInactiveBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Inactive border color"
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Color InactiveBorderColor
        {
            get
            {
                Color result;
                try
                {
                    if (ColorConverter.ConvertFromString(InactiveBorderColorName) is Color color)
                        result = color;
                    else
                        return Colors.Black;
                }
                catch
                {
                    return Colors.Black;
                }

                return result;
            }

            set
            {
                InactiveBorderColorName = new ColorConverter().ConvertToString(value);
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string InactiveBorderColorName { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Color FamilyInactiveBorderColor
        {
            get
            {
                Color result;
                try
                {
                    if (ColorConverter.ConvertFromString(FamilyInactiveBorderColorName) is Color color)
                        result = color;
                    else
                        return Colors.Black;
                }
                catch
                {
                    return Colors.Black;
                }

                return result;
            }

            set
            {
                FamilyInactiveBorderColorName = new ColorConverter().ConvertToString(value);
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string FamilyInactiveBorderColorName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether "Active border thickness"
        /// </summary>
        public int ActiveBorderThickness
        {
            get => _activeBorderThickness;
            set
            {
                if (_activeBorderThickness == value)
                    return;
                _activeBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Active border thickness"
        /// </summary>
        public int FamilyActiveBorderThickness
        {
            get => _familyActiveBorderThickness;
            set
            {
                if (_familyActiveBorderThickness == value)
                    return;
                _familyActiveBorderThickness = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Active border color"
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Color ActiveBorderColor
        {
            get
            {
                Color result;
                try
                {
                    if (ColorConverter.ConvertFromString(ActiveBorderColorName) is Color color)
                        result = color;
                    else
                        return Colors.Black;
                }
                catch
                {
                    return Colors.Black;
                }

                return result;
            }

            set
            {
                ActiveBorderColorName = new ColorConverter().ConvertToString(value);
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string ActiveBorderColorName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether "Active border color for family"
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Color FamilyActiveBorderColor
        {
            get
            {
                Color result;
                try
                {
                    if (ColorConverter.ConvertFromString(FamilyActiveBorderColorName) is Color color)
                        result = color;
                    else
                        return Colors.Black;
                }
                catch
                {
                    return Colors.Black;
                }

                return result;
            }

            set
            {
                FamilyActiveBorderColorName = new ColorConverter().ConvertToString(value);
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        public string FamilyActiveBorderColorName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether "Resize active tab"
        /// </summary>
        public bool ResizeActiveTab
        {
            get => _resizeActiveTab;
            set
            {
                if (_resizeActiveTab == value)
                    return;
                _resizeActiveTab = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Resize active tab for family"
        /// </summary>
        public bool FamilyResizeActiveTab
        {
            get => _familyResizeActiveTab;
            set
            {
                if (_familyResizeActiveTab == value)
                    return;
                _familyResizeActiveTab = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Inactive tabs opacity"
        /// </summary>
        public int InactiveTabsOpacity
        {
            get => _inactiveTabsOpacity;
            set
            {
                if (_inactiveTabsOpacity == value)
                    return;
                _inactiveTabsOpacity = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "Family inactive tabs opacity"
        /// </summary>
        public int FamilyInactiveTabsOpacity
        {
            get => _familyInactiveTabsOpacity;
            set
            {
                if (_familyInactiveTabsOpacity == value)
                    return;
                _familyInactiveTabsOpacity = value;
                OnPropertyChanged();
                RaiseColorizePreviewPropertiesChanged();
            }
        }

        #endregion

        #region Preview settings

        public Brush ColorizePreviewFirstTabTextColor
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilySelectedColorizeScheme.GetTextBrush(0);
                return SelectedColorizeScheme.GetTextBrush(0);
            }
        }

        public Brush ColorizePreviewFirstTabBackground
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone == TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(0) ?? _defaultActiveTabBackground
                        : _defaultActiveTabBackground;
                return ColorizeTabsZone == TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(0) ?? _defaultActiveTabBackground
                    : _defaultActiveTabBackground;
            }
        }

        public Brush ColorizePreviewSecondTabTextColor
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilySelectedColorizeScheme.GetTextBrush(1);
                return SelectedColorizeScheme.GetTextBrush(1);
            }
        }

        public Brush ColorizePreviewSecondTabBackground
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone == TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(1) ?? _defaultInactiveTabBackground
                        : _defaultInactiveTabBackground;
                return ColorizeTabsZone == TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(1) ?? _defaultInactiveTabBackground
                    : _defaultInactiveTabBackground;
            }
        }

        public Brush ColorizePreviewThirdTabTextColor
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilySelectedColorizeScheme.GetTextBrush(2);
                return SelectedColorizeScheme.GetTextBrush(2);
            }
        }

        public Brush ColorizePreviewThirdTabBackground
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone == TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(2) ?? _defaultInactiveTabBackground
                        : _defaultInactiveTabBackground;
                return ColorizeTabsZone == TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(2) ?? _defaultInactiveTabBackground
                    : _defaultInactiveTabBackground;
            }
        }

        public Thickness ColorizePreviewActiveBorderThickness
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    switch (FamilyColorizeTabsZone)
                    {
                        case TabColorizeZone.Background:
                            return new Thickness(FamilyActiveBorderThickness);
                        case TabColorizeZone.BorderLeft:
                            return new Thickness(FamilyColorizeTabsBorderThickness, 0, 0, 0);
                        case TabColorizeZone.BorderBottom:
                            return new Thickness(0, 0, 0, FamilyColorizeTabsBorderThickness);
                        case TabColorizeZone.BorderTop:
                            return new Thickness(0, FamilyColorizeTabsBorderThickness, 0, 0);
                        case TabColorizeZone.BorderRight:
                            return new Thickness(0, 0, FamilyColorizeTabsBorderThickness, 0);
                        case TabColorizeZone.BorderAll:
                            return new Thickness(FamilyColorizeTabsBorderThickness);
                        default:
                            return new Thickness(0);
                    }

                switch (ColorizeTabsZone)
                {
                    case TabColorizeZone.Background:
                        return new Thickness(ActiveBorderThickness);
                    case TabColorizeZone.BorderLeft:
                        return new Thickness(ColorizeTabsBorderThickness, 0, 0, 0);
                    case TabColorizeZone.BorderBottom:
                        return new Thickness(0, 0, 0, ColorizeTabsBorderThickness);
                    case TabColorizeZone.BorderTop:
                        return new Thickness(0, ColorizeTabsBorderThickness, 0, 0);
                    case TabColorizeZone.BorderRight:
                        return new Thickness(0, 0, ColorizeTabsBorderThickness, 0);
                    case TabColorizeZone.BorderAll:
                        return new Thickness(ColorizeTabsBorderThickness);
                    default:
                        return new Thickness(0);
                }
            }
        }

        public Thickness ColorizePreviewInactiveBorderThickness
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    switch (FamilyColorizeTabsZone)
                    {
                        case TabColorizeZone.Background:
                            return new Thickness(FamilyInactiveBorderThickness);
                        case TabColorizeZone.BorderLeft:
                            return new Thickness(FamilyColorizeTabsBorderThickness, 0, 0, 0);
                        case TabColorizeZone.BorderBottom:
                            return new Thickness(0, 0, 0, FamilyColorizeTabsBorderThickness);
                        case TabColorizeZone.BorderTop:
                            return new Thickness(0, FamilyColorizeTabsBorderThickness, 0, 0);
                        case TabColorizeZone.BorderRight:
                            return new Thickness(0, 0, FamilyColorizeTabsBorderThickness, 0);
                        case TabColorizeZone.BorderAll:
                            return new Thickness(FamilyColorizeTabsBorderThickness);
                        default:
                            return new Thickness(0);
                    }

                switch (ColorizeTabsZone)
                {
                    case TabColorizeZone.Background:
                        return new Thickness(InactiveBorderThickness);
                    case TabColorizeZone.BorderLeft:
                        return new Thickness(ColorizeTabsBorderThickness, 0, 0, 0);
                    case TabColorizeZone.BorderBottom:
                        return new Thickness(0, 0, 0, ColorizeTabsBorderThickness);
                    case TabColorizeZone.BorderTop:
                        return new Thickness(0, ColorizeTabsBorderThickness, 0, 0);
                    case TabColorizeZone.BorderRight:
                        return new Thickness(0, 0, ColorizeTabsBorderThickness, 0);
                    case TabColorizeZone.BorderAll:
                        return new Thickness(ColorizeTabsBorderThickness);
                    default:
                        return new Thickness(0);
                }
            }
        }

        public Brush ColorizePreviewFirstBorderBrush
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone != TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(0) ?? Brushes.Transparent
                        : new SolidColorBrush(FamilyActiveBorderColor);
                return ColorizeTabsZone != TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(0) ?? Brushes.Transparent
                    : new SolidColorBrush(ActiveBorderColor);
            }
        }

        public Brush ColorizePreviewSecondBorderBrush
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone != TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(1) ?? Brushes.Transparent
                        : new SolidColorBrush(FamilyInactiveBorderColor);
                return ColorizeTabsZone != TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(1) ?? Brushes.Transparent
                    : new SolidColorBrush(InactiveBorderColor);
            }
        }

        public Brush ColorizePreviewThirdBorderBrush
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyColorizeTabsZone != TabColorizeZone.Background
                        ? FamilySelectedColorizeScheme.GetBrush(2) ?? Brushes.Transparent
                        : new SolidColorBrush(FamilyInactiveBorderColor);
                return ColorizeTabsZone != TabColorizeZone.Background
                    ? SelectedColorizeScheme.GetBrush(2) ?? Brushes.Transparent
                    : new SolidColorBrush(InactiveBorderColor);
            }
        }

        public double ColorizePreviewInactiveTabOpacity
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyInactiveTabsOpacity / 100.0;
                return InactiveTabsOpacity / 100.0;
            }
        }

        public int PreviewActiveTabHeight
        {
            get
            {
                if (!UseProjectSettingsForFamilyTabs && SelectedColorizeSettingsTabIndex == 1)
                    return FamilyResizeActiveTab ? 26 : 20;
                return ResizeActiveTab ? 26 : 20;
            }
        }
        #endregion

        #region Default colorize masks

        public bool ColorizeByDocumentMask
        {
            get => _colorizeByDocumentMask;
            set
            {
                if (_colorizeByDocumentMask == value)
                    return;
                _colorizeByDocumentMask = value;
                OnPropertyChanged();
                if (value)
                    ColorizeByViewMask = false;
            }
        }

        public bool FamilyColorizeByDocumentMask
        {
            get => _familyColorizeByDocumentMask;
            set
            {
                if (_familyColorizeByDocumentMask == value)
                    return;
                _familyColorizeByDocumentMask = value;
                OnPropertyChanged();
                if (value)
                    FamilyColorizeByViewMask = false;
            }
        }

        public bool ColorizeByViewMask
        {
            get => _colorizeByViewMask;
            set
            {
                if (_colorizeByViewMask == value)
                    return;
                _colorizeByViewMask = value;
                OnPropertyChanged();
                if (value)
                    ColorizeByDocumentMask = false;
            }
        }

        public bool FamilyColorizeByViewMask
        {
            get => _familyColorizeByViewMask;
            set
            {
                if (_familyColorizeByViewMask == value)
                    return;
                _familyColorizeByViewMask = value;
                OnPropertyChanged();
                if (value)
                    FamilyColorizeByDocumentMask = false;
            }
        }

        #endregion

        #region Service properties
        [System.Xml.Serialization.XmlIgnore]
        public List<string> ViewMaskNames { get; }

        [System.Xml.Serialization.XmlIgnore]
        public SolidColorBrush PreviewBackground { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public SolidColorBrush TopPreviewBackground { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public SolidColorBrush SecondPreviewBackground { get; private set; }

        public System.Windows.Input.ICommand AddNewColorizeSchemeCommand => new RelayCommand<ModPlusWindow>(parentWin =>
        {
            try
            {
                var win = new NewColorizeSchemeNameWindow(parentWin, 
                    ColorizeSchemes.Select(s=> s.Name).ToList());
                if (win.ShowDialog() != true)
                    return;
                var newScheme = new ColorizeScheme(win.TbName.Text, true);
                newScheme.ColorRules.Add(new ColorRule(Colors.Red, Colors.White));
                ColorizeSchemes.Add(newScheme);
                SelectedColorizeScheme = newScheme;
                RaiseColorizePreviewPropertiesChanged();
            }
            catch (Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        });

        public System.Windows.Input.ICommand RemoveSelectedColorizeSchemeCommand => new RelayCommand(() =>
        {
            try
            {
                ColorizeSchemes.Remove(SelectedColorizeScheme);
                SelectedColorizeScheme = ColorizeSchemes.Last();
                RaiseColorizePreviewPropertiesChanged();
            }
            catch (Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        });

        public System.Windows.Input.ICommand AddNewColorCommand => new RelayCommand(() =>
        {
            try
            {
                SelectedColorizeScheme.ColorRules.Add(new ColorRule(Colors.Red, Colors.White));
                RaiseColorizePreviewPropertiesChanged();
            }
            catch (Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        });

        public System.Windows.Input.ICommand RemoveColorRuleCommand => new RelayCommand<ColorRule>(colorRule =>
        {
            try
            {
                if (SelectedColorizeScheme.ColorRules.Count == 1)
                {
                    MessageBox.Show(Language.GetItem("RevitDlls", "c11"), MessageBoxIcon.Alert);
                    return;
                }

                SelectedColorizeScheme.ColorRules.Remove(colorRule);
                RaiseColorizePreviewPropertiesChanged();
            }
            catch (Exception ex)
            {
                ExceptionBox.Show(ex);
            }
        });

        public List<string> CustomColorizeSchemes { get; set; }

        public List<string> CustomColorizeSchemeTitleMasks { get; set; }

        public List<string> FamilyCustomColorizeSchemeTitleMasks { get; set; }
        public List<string> CustomColorizeSchemeViewTitleMasks { get; set; }
        public List<string> FamilyCustomColorizeSchemeViewTitleMasks { get; set; }

        #endregion

        #region Methods

        class ColorPair
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ColorPair"/> class.
            /// </summary>
            /// <param name="backgroundColor">Background color as string #hex</param>
            /// <param name="textColor">Text color as string #hex</param>
            public ColorPair(string backgroundColor, string textColor)
            {
                BackgroundColor = backgroundColor;
                TextColor = textColor;
            }

            /// <summary>
            /// Gets background color as string #hex
            /// </summary>
            public string BackgroundColor { get; }

            /// <summary>
            /// Gets text color as string #hex
            /// </summary>
            public string TextColor { get; }
        }

        /// <summary>
        /// Combine string for save custom colors to *.XML file
        /// </summary>
        public void SaveCustomColorSchemes()
        {
            CustomColorizeSchemes.Clear();
            CustomColorizeSchemeTitleMasks.Clear();
            CustomColorizeSchemeViewTitleMasks.Clear();
            FamilyCustomColorizeSchemeTitleMasks.Clear();
            FamilyCustomColorizeSchemeViewTitleMasks.Clear();

            foreach (var customColorizeScheme in ColorizeSchemes)
            {
                if (customColorizeScheme.IsEnabledToModify)
                    CustomColorizeSchemes.Add($"{customColorizeScheme.Name},{string.Join(",", customColorizeScheme.ColorRules.Select(c => $"{c.Color}|{c.TextColor}"))}");

                CustomColorizeSchemeTitleMasks.Add($"{customColorizeScheme.Name}|{string.Join("|", customColorizeScheme.ColorRules.Select(c => c.DocumentNameMask))}");
                CustomColorizeSchemeViewTitleMasks.Add($"{customColorizeScheme.Name}|{string.Join("|", customColorizeScheme.ColorRules.Select(c => c.ViewNameMask))}");

                FamilyCustomColorizeSchemeTitleMasks.Add($"{customColorizeScheme.Name}|{string.Join("|", customColorizeScheme.ColorRules.Select(c => c.FamilyDocumentNameMask))}");
                FamilyCustomColorizeSchemeViewTitleMasks.Add($"{customColorizeScheme.Name}|{string.Join("|", customColorizeScheme.ColorRules.Select(c => c.FamilyViewNameMask))}");
            }
        }

        private bool GetIsEnabledColorizing()
        {
            return true;
        }

        private List<ColorizeScheme> GetColorSchemes()
        {
            // Always defaults
            var result = new List<ColorizeScheme>();
            result.AddRange(GetDefaultColorSchemes());

            try
            {
                // Add custom
                result.AddRange(GetCustomColorSchemes());

                // LoadCustomTitleMasks
                LoadColorSchemeDocumentTitleMasks(result);
                LoadColorSchemeViewTitleMasks(result);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            return result;
        }

        private IEnumerable<ColorizeScheme> GetDefaultColorSchemes()
        {
            var defaultColors = new Dictionary<string, List<ColorPair>>
            {
                // 1. Rainbow Pastels (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Rainbow Pastels", new List<ColorPair>
                    {
                        new("#FFB7B2", "#000000"),
                        new("#E2F0CB", "#000000"),
                        new("#C7CEEA", "#000000"),
                        new("#B5EAD7", "#000000"),
                        new("#FFDAC1", "#000000"),
                        new("#D77BFF", "#f5f5f5"),
                        new("#FF857A", "#f5f5f5"),
                        new("#A8E6A0", "#000000"),
                        new("#9AB7FF", "#000000"),
                        new("#D4A5A5", "#000000")
                    }
                },

                // 2. Blissful June (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Blissful June", new List<ColorPair>
                    {
                        new("#9BC6D3", "#000000"),
                        new("#A6D6C3", "#000000"),
                        new("#CBDDC3", "#000000"),
                        new("#E8E3CC", "#000000"),
                        new("#EAE8DF", "#000000"),
                        new("#F5D3D6", "#000000"),
                        new("#FFB347", "#000000"),
                        new("#7EC4A8", "#000000"),
                        new("#D4C9A5", "#000000"),
                        new("#E6B8B8", "#000000")
                    }
                },

                // 3. Pink & Blue Pastels Set (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Pink & Blue Pastels Set", new List<ColorPair>
                    {
                        new("#FEE9F0", "#000000"),
                        new("#FDD5E8", "#000000"),
                        new("#B9CBED", "#000000"),
                        new("#C8E4F4", "#000000"),
                        new("#FFB6D9", "#000000"),
                        new("#A5BEF2", "#000000"),
                        new("#FF9CC7", "#000000"),
                        new("#8AA8E0", "#000000"),
                        new("#E4C1F9", "#000000"),
                        new("#D9A3C3", "#000000")
                    }
                },

                // 4. Bright Advice (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Bright Advice", new List<ColorPair>
                    {
                        new("#FFD83B", "#000000"),
                        new("#D94F4A", "#000000"),
                        new("#611ACA", "#F5F5F5"),
                        new("#E53271", "#F5F5F5"),
                        new("#0066DD", "#F5F5F5"),
                        new("#FFAA00", "#000000"),
                        new("#00D1A7", "#000000"),
                        new("#8A2BE2", "#F5F5F5"),
                        new("#00C472", "#000000"),
                        new("#CC00CC", "#F5F5F5")
                    }
                },

                // 5. Dullest Pastels (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Dullest Pastels", new List<ColorPair>
                    {
                        new("#7DB08D", "#000000"),
                        new("#6B5E8F", "#F5F5F5"),
                        new("#8F5E7E", "#F5F5F5"),
                        new("#CAAEA4", "#000000"),
                        new("#D5CEBD", "#000000"),
                        new("#9DB6C6", "#000000"),
                        new("#4A7559", "#F5F5F5"),
                        new("#6E639B", "#F5F5F5"),
                        new("#D49BB6", "#000000"),
                        new("#7A6363", "#F5F5F5")
                    }
                },

                // 6. Happy Like Pastels (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Happy Like Pastels", new List<ColorPair>
                    {
                        new("#F9DEDF", "#000000"),
                        new("#9ED2F6", "#000000"),
                        new("#F9DFC7", "#000000"),
                        new("#F6F5F0", "#000000"),
                        new("#9DDCE0", "#000000"),
                        new("#B8AFEF", "#000000"),
                        new("#F8C8CA", "#000000"),
                        new("#7BB8E8", "#000000"),
                        new("#F4C99D", "#000000"),
                        new("#E6D1F2", "#000000")
                    }
                },

                // 7. Endless Color (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Endless Color", new List<ColorPair>
                    {
                        new("#0A39E7", "#F5F5F5"),
                        new("#00C313", "#000000"),
                        new("#FFDD00", "#000000"),
                        new("#FF3100", "#F5F5F5"),
                        new("#7E0095", "#F5F5F5"),
                        new("#FF00A2", "#F5F5F5"),
                        new("#0055FF", "#F5F5F5"),
                        new("#A8FF38", "#000000"),
                        new("#FF9500", "#000000"),
                        new("#CC00CC", "#F5F5F5")
                    }
                },

                // 8. Indian Festive Colors (10 пар цветов #BACKGROUND-COLOR #TEXT-COLOR)
                {
                    "Indian Festive Colors", new List<ColorPair>
                    {
                        new("#DC26D2", "#F5F5F5"),
                        new("#FFCA05", "#000000"),
                        new("#2600DC", "#F5F5F5"),
                        new("#EE2D26", "#F5F5F5"),
                        new("#00A550", "#F5F5F5"),
                        new("#C85F00", "#000000"),
                        new("#9400D3", "#F5F5F5"),
                        new("#FF1493", "#F5F5F5"),
                        new("#00CED1", "#000000"),
                        new("#4B0082", "#F5F5F5")
                    }
                }
            };
            
            foreach (var colorRule in defaultColors)
            {
                var colorizeScheme = new ColorizeScheme(colorRule.Key, false);
                foreach (var color in colorRule.Value)
                {
                    colorizeScheme.AddColor(color.BackgroundColor, color.TextColor);
                }

                yield return colorizeScheme;
            }

            var darkColorRules = new Dictionary<string, List<string>>
            {
                // 9. Dark Rainbow Gradient (10 цветов фона, текст #f5f5f5)
                {
                    "Dark Rainbow Gradient (Dark Theme)", new List<string>
                    {
                        "#020C3B",
                        "#7A4E00",
                        "#5C0A56",
                        "#1E6E00",
                        "#A87B00",
                        "#2C0054",
                        "#8F0000",
                        "#3258C3",
                        "#664B00",
                        "#4A0072"
                    }
                },

                // 10. Gentle Night (10 цветов фона, текст #f5f5f5)
                {
                    "Gentle Night (Dark Theme)", new List<string>
                    {
                        "#040F36",
                        "#7E254E",
                        "#C77D33",
                        "#3258C3",
                        "#31115A",
                        "#0A1B5F",
                        "#A8326D",
                        "#546C6A",
                        "#4A76D1",
                        "#5E1A7A"
                    }
                },

                // 11. Chill In The Night (10 цветов фона, текст #f5f5f5)
                {
                    "Chill In The Night (Dark Theme)", new List<string>
                    {
                        "#203960",
                        "#E74C3C",
                        "#8B8F8F",
                        "#27AE60",
                        "#2C2853",
                        "#8A5500",
                        "#2C5673",
                        "#9B59B6",
                        "#1A1F4B",
                        "#16A085"
                    }
                },

                // 12. Dark Samurai (10 цветов фона, текст #f5f5f5)
                {
                    "Dark Samurai (Dark Theme)", new List<string>
                    {
                        "#8E3C2E",
                        "#3A5F0B",
                        "#866B56",
                        "#2F2B3A",
                        "#5C5440",
                        "#B22222",
                        "#546C6A",
                        "#8B4513",
                        "#404E5B",
                        "#5A4A42"
                    }
                }
            };

            foreach (var colorRule in darkColorRules)
            {
                var colorizeScheme = new ColorizeScheme(colorRule.Key, false);
                colorizeScheme.AddColors(colorRule.Value, "#f5f5f5");
                yield return colorizeScheme;
            }
        }

        private IEnumerable<ColorizeScheme> GetCustomColorSchemes()
        {
            foreach (var scheme in CustomColorizeSchemes)
            {
                if (string.IsNullOrEmpty(scheme))
                    continue;
                var split = scheme.Split(',');
                if (split.Length <= 1)
                    continue;
                var name = split[0];
                var items = new List<ColorRule>();
                if (split.Skip(1).Any(s => s.StartsWith("T")))
                {
                    if (ColorConverter.ConvertFromString(split.Skip(1).First(s => s.StartsWith("T")).Substring(1)) is not Color textColor)
                        continue;
                    foreach (var s in split.Skip(1))
                    {
                        if (s.StartsWith("T"))
                            continue;

                        if (ColorConverter.ConvertFromString(s) is Color backgroundColor)
                            items.Add(new ColorRule(backgroundColor, textColor));
                    }
                }
                else
                {
                    foreach (var s in split.Skip(1))
                    {
                        if (!s.Contains("|"))
                            continue;
                        var bkFull = s.Split('|')[0];
                        var txFull = s.Split('|')[1];
                        if (ColorConverter.ConvertFromString(bkFull) is Color backgroundColor &&
                            ColorConverter.ConvertFromString(txFull) is Color textColor)
                            items.Add(new ColorRule(backgroundColor, textColor));
                    }
                }

                if (items.Any())
                {
                    var colorScheme = new ColorizeScheme(name, true);
                    foreach (var item in items)
                        colorScheme.ColorRules.Add(item);
                    yield return colorScheme;
                }
            }
        }

        private void LoadColorSchemeDocumentTitleMasks(IReadOnlyCollection<ColorizeScheme> schemes)
        {
            foreach (var mask in CustomColorizeSchemeTitleMasks)
            {
                if (string.IsNullOrEmpty(mask))
                    continue;
                try
                {
                    var split = mask.Split('|');
                    if (split.Length <= 1)
                        continue;
                    var name = split[0];
                    var forName = schemes.FirstOrDefault(s => s.Name == name);
                    if (forName is null)
                        continue;

                    var masks = split.Skip(1).ToList();
                    for (var i = 0; i < masks.Count; i++)
                    {
                        if (forName.ColorRules.Count > i)
                            forName.ColorRules[i].DocumentNameMask = masks[i];
                    }
                }
                catch
                {
                    // try - in case of wrong string
                }
            }

            foreach (var mask in FamilyCustomColorizeSchemeTitleMasks)
            {
                if (string.IsNullOrEmpty(mask))
                    continue;
                try
                {
                    var split = mask.Split('|');
                    if (split.Length <= 1)
                        continue;
                    var name = split[0];
                    var forName = schemes.FirstOrDefault(s => s.Name == name);
                    if (forName is null)
                        continue;

                    var masks = split.Skip(1).ToList();
                    for (var i = 0; i < masks.Count; i++)
                    {
                        if (forName.ColorRules.Count > i)
                            forName.ColorRules[i].FamilyDocumentNameMask = masks[i];
                    }
                }
                catch
                {
                    // try - in case of wrong string
                }
            }
        }

        private void LoadColorSchemeViewTitleMasks(IReadOnlyCollection<ColorizeScheme> schemes)
        {
            foreach (var mask in CustomColorizeSchemeViewTitleMasks)
            {
                if (string.IsNullOrEmpty(mask))
                    continue;
                try
                {
                    var split = mask.Split('|');
                    if (split.Length <= 1)
                        continue;
                    var name = split[0];
                    var forName = schemes.FirstOrDefault(s => s.Name == name);
                    if (forName is null)
                        continue;

                    var masks = split.Skip(1).ToList();
                    for (var i = 0; i < masks.Count; i++)
                    {
                        if (forName.ColorRules.Count > i)
                            forName.ColorRules[i].ViewNameMask = masks[i];
                    }
                }
                catch
                {
                    // try - in case of wrong string
                }
            }

            foreach (var mask in FamilyCustomColorizeSchemeViewTitleMasks)
            {
                if (string.IsNullOrEmpty(mask))
                    continue;
                try
                {
                    var split = mask.Split('|');
                    if (split.Length <= 1)
                        continue;
                    var name = split[0];
                    var forName = schemes.FirstOrDefault(s => s.Name == name);
                    if (forName is null)
                        continue;

                    var masks = split.Skip(1).ToList();
                    for (var i = 0; i < masks.Count; i++)
                    {
                        if (forName.ColorRules.Count > i)
                            forName.ColorRules[i].FamilyViewNameMask = masks[i];
                    }
                }
                catch
                {
                    // try - in case of wrong string
                }
            }
        }

        private void SwitchTabBackgroundBrushes()
        {
            var isDarkTheme = false;
#if R2019 || R2020 || R2021 || R2022 || R2023 || R2024
#else
            isDarkTheme = UIThemeManager.CurrentTheme == UITheme.Dark;
#endif
            _defaultInactiveTabBackground = isDarkTheme
                ? (SolidColorBrush)new BrushConverter().ConvertFrom("#454f61")
                : (SolidColorBrush)new BrushConverter().ConvertFrom("#CCCCCC");
            
            _defaultActiveTabBackground = isDarkTheme 
                ? (SolidColorBrush)new BrushConverter().ConvertFrom("#222933") 
                : Brushes.White;
            
            OnPropertyChanged(nameof(ColorizePreviewFirstTabBackground));
            OnPropertyChanged(nameof(ColorizePreviewSecondTabBackground));
            OnPropertyChanged(nameof(ColorizePreviewThirdTabBackground));
            OnPropertyChanged(nameof(ColorizePreviewFirstTabTextColor));
            OnPropertyChanged(nameof(ColorizePreviewSecondTabTextColor));
            OnPropertyChanged(nameof(ColorizePreviewThirdTabTextColor));

            SecondPreviewBackground = _defaultInactiveTabBackground;
            OnPropertyChanged(nameof(SecondPreviewBackground));
            
            PreviewBackground = _defaultActiveTabBackground;
            OnPropertyChanged(nameof(PreviewBackground));

            TopPreviewBackground = isDarkTheme 
                ? (SolidColorBrush)new BrushConverter().ConvertFrom("#3b4453") 
                : (SolidColorBrush)new BrushConverter().ConvertFrom("#f5f5f5");
            OnPropertyChanged(nameof(TopPreviewBackground));

            OnPropertyChanged(nameof(ColorizePreviewInactiveTabOpacity));
            OnPropertyChanged(nameof(PreviewActiveTabHeight));
        }

        private void RaiseColorizePreviewPropertiesChanged()
        {
            OnPropertyChanged(nameof(ColorizePreviewFirstTabBackground));
            OnPropertyChanged(nameof(ColorizePreviewSecondTabBackground));
            OnPropertyChanged(nameof(ColorizePreviewThirdTabBackground));

            OnPropertyChanged(nameof(ColorizePreviewActiveBorderThickness));
            OnPropertyChanged(nameof(ColorizePreviewInactiveBorderThickness));

            OnPropertyChanged(nameof(ColorizePreviewFirstBorderBrush));
            OnPropertyChanged(nameof(ColorizePreviewSecondBorderBrush));
            OnPropertyChanged(nameof(ColorizePreviewThirdBorderBrush));

            OnPropertyChanged(nameof(ColorizePreviewFirstTabTextColor));
            OnPropertyChanged(nameof(ColorizePreviewSecondTabTextColor));
            OnPropertyChanged(nameof(ColorizePreviewThirdTabTextColor));

            OnPropertyChanged(nameof(ColorizePreviewInactiveTabOpacity));
            OnPropertyChanged(nameof(PreviewActiveTabHeight));
        }
        #endregion
    }
}
