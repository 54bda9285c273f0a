/*
 * Holds the user's view-creation options and acts as a bindable view model: flag and selection
 * setters raise property change notifications, while the plain numeric and name properties do not.
 * Element selections are kept as RevitElementModel objects that XML serialization skips. Their
 * setters copy each model's Name into a string property, so only the names are stored.
 * IsNeedShowWarning is derived from CreateElevation and the matching family type model, so each
 * setter that can change its result also announces it.
 */
namespace lanvaZo.Models
{
    using System.Xml.Serialization;
    using Enums;
    using ModPlusAPI.Mvvm;

    public class UserSettings : ObservableObject
    {
        private RevitElementModel _templateModel;
        private RevitElementModel _sheetModel;
        private RevitElementModel _elevationFamilyTypeModel;
        private RevitElementModel _sectionFamilyTypeModel;
        private WallOrientationModes _wallOrientationMode = WallOrientationModes.Manual;
        private bool _isRoom;
        private bool _isWall;
        private bool _isColumn;
        private bool _createElevation;
        /// <summary>
        /// View creation starts enabled, while the elevation option starts disabled.
        /// </summary>
        private bool _createCutView = true;

        public int CurveSplitNumber { get; set; } = 10; // Количество разбиений кривой стены/границы помещения для последующего создания точек
        public string ByRoomViewsName { get; set; }
        public string ByWallViewsName { get; set; }
        public string ByColumnViewsName { get; set; }
        public int DownOffSet { get; set; }
        public int TopOffSet { get; set; }
        public int InsideOffSet { get; set; }
        public int SideOffset { get; set; }
        public int ProjectionLength { get; set; } = 100;
        public bool CutForTopFloorLine { get; set; } // Обрезка видовых экранов по уровню вышележащего перекрытия
        public bool IsReversed { get; set; } // Переворот видового экрана
        public bool IsRoom
        {
            get => _isRoom;
            set
            {
                // Equal values return early, so bindings are not told of a change that did not
                // happen.
                if (value == _isRoom)
                    return;
                _isRoom = value;
                OnPropertyChanged(nameof(IsRoom));
            }
        }
        public bool IsWall
        {
            get => _isWall;
            set
            {
                if (value == _isWall)
                    return;
                _isWall = value;
                OnPropertyChanged(nameof(IsWall));
            }
        }
        public bool IsColumn
        {
            get => _isColumn;
            set
            {
                if (value == _isColumn)
                    return;
                _isColumn = value;
                OnPropertyChanged(nameof(IsColumn));
            }
        }
        public bool CutForBottomFloorLine { get; set; } // Обрезка видовых экранов по уровню нижележащего перекрытия

        /// <summary>
        /// Toggling this changes which family type model IsNeedShowWarning checks, so that property
        /// is announced again.
        /// </summary>
        public bool CreateElevation
        {
            get => _createElevation;
            set
            {
                if (_createElevation == value)
                    return;
                _createElevation = value;
                OnPropertyChanged(nameof(CreateElevation));
                OnPropertyChanged(nameof(IsNeedShowWarning));
            }
        }

        public bool CreateCutView
        {
            get => _createCutView;
            set
            {
                if (_createCutView == value)
                    return;
                _createCutView = value;
                OnPropertyChanged(nameof(CreateCutView));
                OnPropertyChanged(nameof(IsNeedShowWarning));
            }
        }

        /// <summary>
        /// These start as empty strings rather than null; the model setters below overwrite them
        /// with the chosen element's name.
        /// </summary>
        public string TemplateName { get; set; } = string.Empty;
        public string SheetName { get; set; } = string.Empty;
        public string ElevationFamilyTypeName { get; set; } = string.Empty;
        public string SectionFamilyTypeName { get; set; } = string.Empty;

        [XmlIgnore]
        public RevitElementModel TemplateModel
        {
            get => _templateModel;
            set
            {
                // Unlike the family type models, this setter reads value.Name directly, so
                // assigning null throws; callers must pass an element.
                _templateModel = value;
                TemplateName = value.Name;
                OnPropertyChanged(nameof(TemplateModel));
            }
        }

        [XmlIgnore]
        public RevitElementModel SheetModel
        {
            get => _sheetModel;
            set
            {
                _sheetModel = value;
                SheetName = value.Name;
                OnPropertyChanged(nameof(SheetModel));
            }
        }

        [XmlIgnore]
        public RevitElementModel ElevationFamilyTypeModel
        {
            get => _elevationFamilyTypeModel;
            set
            {
                _elevationFamilyTypeModel = value;
                // A null model is accepted and stores an empty name.
                ElevationFamilyTypeName = value?.Name ?? string.Empty;
                OnPropertyChanged(nameof(ElevationFamilyTypeModel));
                OnPropertyChanged(nameof(IsNeedShowWarning));
            }
        }

        [XmlIgnore]
        public RevitElementModel SectionFamilyTypeModel
        {
            get => _sectionFamilyTypeModel;
            set
            {
                _sectionFamilyTypeModel = value;
                SectionFamilyTypeName = value?.Name ?? string.Empty;
                OnPropertyChanged(nameof(SectionFamilyTypeModel));
                OnPropertyChanged(nameof(IsNeedShowWarning));
            }
        }

        /// <summary>
        /// True when the family type needed for the chosen view kind is missing or invalid.
        /// Example: with CreateElevation true and ElevationFamilyTypeModel null, null != true, so
        /// the warning shows; a valid model gives false.
        /// </summary>
        [XmlIgnore]
        public bool IsNeedShowWarning => CreateElevation
            ? ElevationFamilyTypeModel?.IsValid != true
            : SectionFamilyTypeModel?.IsValid != true;

        public WallOrientationModes WallOrientationMode
        {
            get => _wallOrientationMode;
            set
            {
                // Assigns and notifies without an equality check, so setting the same mode still
                // raises a change.
                _wallOrientationMode = value;
                OnPropertyChanged(nameof(WallOrientationMode));
            }
        }
    }
}
