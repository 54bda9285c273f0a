using obmeRio.Enums;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using Workset = Autodesk.Revit.DB.Workset;

namespace obmeRio.Models
{
    /// <summary>
    /// The link item
    /// </summary>
    public class LinkItem : ObservableObject
    {
        /// <summary>
        /// Backing fields. Every setter below returns early on an equal value, so PropertyChanged
        /// fires only on a real change.
        /// </summary>
        private bool _isSelected;
        private string _name;
        private LinkType _type;
        private LinkStatusType _status;
        private string _path;
        private string _worksetName;
        private string _worksetToolTip;
        private string _instanceWorksetName;
        private string _instanceWorksetToolTip;
        private WorksetId _selectedTypeWorksetId;
        private WorksetId _selectedInstanceWorksetId;

        /// <summary>Gets or sets the value indicating whether this link is selected</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>Gets or sets the name</summary>
        public string Name
        {
            get => _name;
            set
            {
                // String equality is ordinal, so a change of letter case alone still counts as a
                // change and notifies.
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>Gets or sets the link type</summary>
        public LinkType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;
                _type = value;
                OnPropertyChanged(nameof(Type));
                // CanManageWorksets is derived from Type and Status, so both setters must raise it
                // as well. Any new input to that property needs the same.
                OnPropertyChanged(nameof(CanManageWorksets));
            }
        }

        /// <summary>
        /// Связь Revit, найденная по пути, - можно управлять рабочими наборами
        /// </summary>
        public bool CanManageWorksets =>
            Type == LinkType.Revit && Status != LinkStatusType.NotFound;

        /// <summary>Gets or sets the link status</summary>
        public LinkStatusType Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;
                _status = value;
                OnPropertyChanged(nameof(Status));
                // Setting Status to NotFound turns CanManageWorksets false for bound views.
                OnPropertyChanged(nameof(CanManageWorksets));
            }
        }

        /// <summary>Gets or sets the path</summary>
        public string Path
        {
            get => _path;
            set
            {
                // The comparison is exact, so "C:\a.rvt" versus "c:/a.rvt" counts as a new path.
                // Use LinkPathNormalizer when equivalence matters.
                if (_path == value)
                    return;
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }

        /// <summary>
        /// Имя рабочего набора
        /// </summary>
        public string WorksetName
        {
            get => _worksetName;
            set
            {
                if (_worksetName == value)
                    return;
                _worksetName = value;
                OnPropertyChanged(nameof(WorksetName));
            }
        }

        /// <summary>
        /// Подсказка к имени рабочего набора
        /// </summary>
        public string WorksetToolTip
        {
            get => _worksetToolTip;
            set
            {
                if (_worksetToolTip == value)
                    return;
                _worksetToolTip = value;
                OnPropertyChanged(nameof(WorksetToolTip));
            }
        }

        /// <summary>
        /// Имя рабочего набора экземпляра
        /// </summary>
        public string InstanceWorksetName
        {
            get => _instanceWorksetName;
            set
            {
                if (_instanceWorksetName == value)
                    return;
                _instanceWorksetName = value;
                OnPropertyChanged(nameof(InstanceWorksetName));
            }
        }

        /// <summary>
        /// Имя рабочего набора экземпляра первого из выделенных элементов
        /// </summary>
        public string FirstInstanceWorksetName { get; set; }

        /// <summary>
        /// Подсказка к имени рабочего набора экземпляра
        /// </summary>
        public string InstanceWorksetToolTip
        {
            get => _instanceWorksetToolTip;
            set
            {
                if (_instanceWorksetToolTip == value)
                    return;
                _instanceWorksetToolTip = value;
                OnPropertyChanged(nameof(InstanceWorksetToolTip));
            }
        }

        /// <summary>
        /// Идентификатор выбранного для отправки рабочего набора
        /// </summary>
        public WorksetId SelectedTypeWorksetId
        {
            get => _selectedTypeWorksetId;
            set
            {
                // object.Equals accepts null on either side. Otherwise it defers to WorksetId's
                // own Equals, so a different instance with the same id does not notify.
                if (Equals(_selectedTypeWorksetId, value))
                    return;
                _selectedTypeWorksetId = value;
                OnPropertyChanged(nameof(SelectedTypeWorksetId));
            }
        }

        /// <summary>
        /// Идентификатор выбранного для отправки рабочего набора экземпляра
        /// </summary>
        public WorksetId SelectedInstanceWorksetId
        {
            get => _selectedInstanceWorksetId;
            set
            {
                // Same null-tolerant comparison as for the type workset id.
                if (Equals(_selectedInstanceWorksetId, value))
                    return;
                _selectedInstanceWorksetId = value;
                OnPropertyChanged(nameof(SelectedInstanceWorksetId));
            }
        }

        /// <summary>
        /// These two fields follow the same early-return pattern as the fields above.
        /// </summary>
        private string _selectedTypeWorksetName;
        private string _selectedInstanceWorksetName;
        
        /// <summary>
        /// Выбранный для отправки рабочий набор (Имя)
        /// </summary>
        public string SelectedTypeWorksetName
        {
            get => _selectedTypeWorksetName;
            set
            {
                if (_selectedTypeWorksetName == value)
                    return;
                _selectedTypeWorksetName = value;
                OnPropertyChanged(nameof(SelectedTypeWorksetName));
            }
        }
        
        /// <summary>
        /// Выбранный для отправки рабочий набор экземпляра (Имя)
        /// </summary>
        public string SelectedInstanceWorksetName
        {
            get => _selectedInstanceWorksetName;
            set
            {
                if (_selectedInstanceWorksetName == value)
                    return;
                _selectedInstanceWorksetName = value;
                OnPropertyChanged(nameof(SelectedInstanceWorksetName));
            }
        }
    }
}
