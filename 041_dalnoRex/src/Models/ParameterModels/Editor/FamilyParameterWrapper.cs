namespace dalnoRex.Models.ParameterModels.Editor
{
    using System;
    using Autodesk.Revit.DB;
    using Enums;
    using Extensions;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Services;
    using ViewModels;

    /// <summary>
    /// Обертка для параметра семейства
    /// <remarks>набор свойств для работы со списками в Dispatcher</remarks>
    /// </summary>
    public class FamilyParameterWrapper : BaseParameterWithStatusBySpf
    {
        private string _name;
        private FamilyParameterValue _value;
        private bool _isParameterLocked;
        private InstanceOrType _instanceOrType;
        private readonly FamilyManagerService _familyManagerService;
        private bool _isChecked;
        private bool _isVisible = true;

        /// <summary>
        /// Lock state is queried only when the parameter is lockable, otherwise it stays false.
        /// </summary>
        public FamilyParameterWrapper(FamilyParameter familyParameter, FamilyManagerService familyManagerService)
        {
            FamilyParameter = familyParameter;
            _familyManagerService = familyManagerService;
            IsParameterLockable = familyManagerService.IsParameterLockable(familyParameter);
            if (IsParameterLockable)
                _isParameterLocked = familyManagerService.IsParameterLocked(familyParameter);

            _instanceOrType = familyParameter.IsInstance ? InstanceOrType.Instance : InstanceOrType.Type;
            Name = familyParameter.Definition.Name;
            IsShared = familyParameter.IsShared;
            Guid = familyParameter.IsShared ? familyParameter.GUID : Guid.Empty;
            IsBuiltIn = familyParameter.Id.IsNegative();
            IsFamilyParameter = !IsShared && !IsBuiltIn;
            // Storage type mapping also uses the data type, so two parameters with the same Revit
            // storage type may map differently.
            StorageType = familyParameter.StorageType.ToParameterStorageType(familyParameter.Definition.GetDataType());
            GroupType = familyParameter.Definition.GetGroupTypeId();
            Group = LabelUtils.GetLabelForGroup(GroupType);
            BuildToolTip(familyParameter);
        }

        /// <summary>
        /// Параметр
        /// </summary>
        public FamilyParameter FamilyParameter { get; }

        /// <summary>
        /// Тип данных хранилища
        /// </summary>
        public ParameterStorageType StorageType { get; }

        /// <summary>
        /// Может ли параметр быть Locked - только для семейственных параметров
        /// </summary>
        public bool IsParameterLockable { get; }

        /// <summary>
        /// Общий параметр
        /// </summary>
        public bool IsShared { get; }

        /// <summary>
        /// Для общих параметров - значение GUID, для остальных - пустой GUID
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Параметр встроенный
        /// </summary>
        public bool IsBuiltIn { get; }

        /// <summary>
        /// Группа параметра - локализованное имя
        /// </summary>
        public string Group { get; }

        /// <summary>
        /// Группа параметра
        /// </summary>
        public ForgeTypeId GroupType { get; }

        /// <summary>
        /// Имя параметра для отображения
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Отображение типа параметра - параметр семейства (или любого другого)
        /// </summary>
        public bool IsFamilyParameter { get; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public FamilyParameterValue Value
        {
            get => _value;
            set
            {
                if (ReferenceEquals(_value, value))
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Параметр заблокирован (только для семейственных параметров)
        /// </summary>
        public bool IsParameterLocked
        {
            get => _isParameterLocked;
            set
            {
                if (_isParameterLocked == value)
                    return;
                // The field changes only if the family manager accepts the change, but
                // notification always fires so a bound control reverts to the kept value on
                // failure.
                if (_familyManagerService.FM_SetIsLocked(FamilyParameter, value))
                    _isParameterLocked = value;
                OnPropertyChanged(nameof(IsParameterLocked));
            }
        }

        /// <summary>
        /// Параметр экземпляра или типа
        /// </summary>
        public InstanceOrType InstanceOrType
        {
            get => _instanceOrType;
            set
            {
                if (_instanceOrType == value)
                    return;
                // As with the lock, a rejected change keeps the old value while the display is
                // still refreshed.
                if (_familyManagerService.FM_SetIsInstanceOrType(FamilyParameter, value))
                    _instanceOrType = value;
                OnPropertyChanged(nameof(InstanceOrType));
                OnPropertyChanged(nameof(InstanceOrTypeDisplay));
            }
        }

        /// <summary>
        /// Устанавливать ли параметр в экземпляре, или в типе - для отображения в таблице
        /// </summary>
        public string InstanceOrTypeDisplay
        {
            get
            {
                if (InstanceOrType == InstanceOrType.Instance)
                    return Language.GetCommonItem("instance");
                if (InstanceOrType == InstanceOrType.Type)
                    return Language.GetCommonItem("type");

                // Only reachable for values other than Instance or Type.
                return string.Empty;
            }
        }

        /// <summary>
        /// Подсказака
        /// </summary>
        public string ToolTip { get; private set; }

        /// <summary>
        /// Параметр отмечен для выполнения операций - в контексте отображаемых параметров
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Признак видимости строки в контексте связанного представления
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Признак того, что данный параметр может иметь возможность редактирования - <see cref="IsChecked"/>
        /// <remarks> Например, параметр, не существующий в семействе не может быть отредактирован, поэтому
        /// для него необходимо отобразить в сводной таблице свойство <see cref="IsChecked"/> как <c>readonly</c></remarks>
        /// </summary>
        public bool CanCheck { get; set; }

        public override string ToString()
        {
            return Name;
        }

        private void BuildToolTip(FamilyParameter familyParameter)
        {
            if (IsShared)
                ToolTip = Language.GetItem("t20");
            else if (IsBuiltIn)
                ToolTip = Language.GetItem("t21");
            else
                ToolTip = Language.GetItem("t22");

            ToolTip += System.Environment.NewLine;
            // A spec without a label leaves just the kind line and a trailing newline.
            try
            {
                ToolTip += LabelUtils.GetLabelForSpec(familyParameter.Definition.GetDataType());
            }
            catch (Exception)
            {
                // ignored
            }

            if (IsShared)
            {
                ToolTip += System.Environment.NewLine;
                ToolTip += Guid.ToString();
            }
        }
    }
}
