using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ModPlusAPI;
using dalnoRex.Models.ParameterModels.Create;

namespace dalnoRex.Models.ParameterModels.Create
{
    /// <summary>
    /// Базовая модель параметра для создания
    /// </summary>
    public abstract class CreateBaseParameter : BaseTableParameter, IEquatable<CreateBaseParameter>
    {
        private bool _isShared;
        private string _spfGroupName;
        private bool _isChecked;
        private ParameterGroupModel _group;
        private bool _groupSetViaSetter;
        private ParameterDataTypeModel _dataType;
        private ExternalDefinition _externalDefinition;
        private string _description;
        private static readonly object TimeCreateLock = new object();
        private static DateTime _lastTimeCreate;

        private static DateTime NextTimeCreate()
        {
            lock (TimeCreateLock)
            {
                var now = DateTime.Now;
                _lastTimeCreate = now > _lastTimeCreate ? now : _lastTimeCreate.AddTicks(1);
                return _lastTimeCreate;
            }
        }

        /// <inheritdoc />
        protected CreateBaseParameter()
        {
            // Equality and hashing rely on this timestamp, so two parameters with the same name
            // and type still differ; every instance receives a distinct timestamp.
            TimeCreate = NextTimeCreate();
            // Any change to Name, DataType, Group or IsCreateForInstance, including ones raised by
            // derived classes, re-runs the fill check through this handler.
            base.PropertyChanged += OnPropertyChanged;
            // CanCreate and CantCreateReasonString are derived from the collection, so every Add
            // or Clear must notify the view that both have changed.
            CantCreateReasons.CollectionChanged += (_, e) =>
            {
                OnPropertyChanged(nameof(CantCreateReasonString));
                OnPropertyChanged(nameof(CanCreate));
            };
        }

        /// <summary>
        /// Время создания.
        /// Свойство необходимо для точного определения выбранного параметра, например, для параметров с одним именем, но разным типом
        /// </summary>
        public DateTime TimeCreate { get; }
        
        /// <summary>
        /// Имя группы параметра в SPF
        /// </summary>
        public string SpfGroupName
        {
            get => _spfGroupName;
            set
            {
                if (_spfGroupName == value)
                    return;
                _spfGroupName = value;
                OnPropertyChanged(nameof(SpfGroupName));
            }
        }

        /// <summary>
        /// Параметр отмечен для создания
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
        /// Параметр является общим
        /// </summary>
        public bool IsShared
        {
            get => _isShared;
            set
            {
                if (_isShared == value)
                    return;
                _isShared = value;
                OnPropertyChanged(nameof(IsShared));
                // Once the parameter becomes shared, the data type locks. Turning IsShared back
                // off does not unlock it.
                if (value)
                    IsEnabledDataType = false;
            }
        }
        
        /// <summary>
        /// Внешнее определение
        /// </summary>
        public ExternalDefinition ExternalDefinition
        {
            get => _externalDefinition;
            set
            {
                if (ReferenceEquals(_externalDefinition, value))
                    return;
                _externalDefinition = value;
                OnPropertyChanged(nameof(ExternalDefinition));
            }
        }

        /// <summary>
        /// Группа параметра
        /// </summary>
        public ParameterGroupModel Group
        {
            get => _group;
            set
            {
                if (ReferenceEquals(_group, value))
                    return;
                _group = value;
                OnPropertyChanged(nameof(Group));
                // From now on SetGroupWithoutSetter is ignored, so an automatic lookup cannot
                // overwrite a group the user picked.
                _groupSetViaSetter = true;
            }
        }
        
        private bool _isEnabledDataType = true;

        /// <summary>
        /// Доступность типа данных
        /// </summary>
        public bool IsEnabledDataType
        {
            get => _isEnabledDataType;
            set
            {
                if (_isEnabledDataType == value)
                    return;
                _isEnabledDataType = value;
                OnPropertyChanged(nameof(IsEnabledDataType));
            }
        }

        /// <summary>
        /// Тип данных
        /// </summary>
        public virtual ParameterDataTypeModel DataType
        {
            get => _dataType;
            set
            {
                if (ReferenceEquals(_dataType, value))
                    return;
                _dataType = value;
                OnPropertyChanged(nameof(DataType));
            }
        }

        private bool _isCreateForInstance = true;

        /// <summary>
        /// Создавать параметр для экземпляров (true) или типов (false)
        /// </summary>
        public bool IsCreateForInstance
        {
            get => _isCreateForInstance;
            set
            {
                if (_isCreateForInstance == value)
                    return;

                _isCreateForInstance = value;
                OnPropertyChanged(nameof(IsCreateForInstance));
                OnPropertyChanged(nameof(IsCreateForInstanceIndex));
                OnPropertyChanged(nameof(InstanceOrTypeString));
            }
        }

        /// <summary>
        /// Индекс <see cref="IsCreateForInstance"/>. Используется для биндинга с элементами в окне
        /// </summary>
        [XmlIgnore]
        public int IsCreateForInstanceIndex
        {
            // A value of 1 means instance and 0 means type. Any other value written through the
            // setter becomes type.
            get => IsCreateForInstance ? 1 : 0;
            set => IsCreateForInstance = value == 1;
        }

        /// <summary>
        /// Строчное представление <see cref="IsCreateForInstance"/>
        /// </summary>
        [XmlIgnore]
        public string InstanceOrTypeString => Language.GetCommonItem(IsCreateForInstance ? "instance" : "type");

        /// <summary>
        /// Описание параметра
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;
                
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Допускается <see cref="Description"/>
        /// </summary>
        public bool CanSetDescription { get; set; }
        
        /// <summary>
        /// Видимость описания
        /// </summary>
        public bool IsVisibleDescription => !string.IsNullOrEmpty(Description) || CanSetDescription;

        /// <summary>
        /// Можно создать параметр
        /// </summary>
        public bool CanCreate => CantCreateReasons is { Count: 0 };

        /// <summary>
        /// Коллекция с причинами, по которым CanCreate принял значение false
        /// </summary>
        public ObservableCollection<string> CantCreateReasons { get; } = [];

        /// <summary>
        /// Строка, содержащая <see cref="CantCreateReasons"/>
        /// </summary>
        public string CantCreateReasonString => string.Join(Environment.NewLine, CantCreateReasons);

        /// <inheritdoc />
        public bool Equals(CreateBaseParameter other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Only the creation time decides equality, so two objects with identical fields but
            // different TimeCreate are not equal.
            return TimeCreate.Equals(other.TimeCreate);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return TimeCreate.GetHashCode();
        }

        /// <summary>
        /// Определение является тем же типом данных, что и <see cref="DataType"/>
        /// </summary>
        /// <param name="definition">Определение</param>
        public bool IsSameDataType(Definition definition)
        {
            if (DataType is null)
                return false;
            // Throws if the definition is null. Only a missing DataType is guarded here.
            return definition.GetDataType().Equals(DataType.DataType);
        }

        /// <summary>
        /// Определение является той же группой, что и <see cref="Group"/>
        /// </summary>
        /// <param name="definition">Определение</param>
        public bool IsSameGroup(Definition definition)
        {
            if (Group is null)
                return false;
            return definition.GetGroupTypeId().Equals(Group.ParameterGroup);
        }
        
        /// <summary>
        /// Проверка правильности заполнения параметра
        /// </summary>
        public virtual void CheckValidFill()
        {
            // The reasons are rebuilt from scratch, so a derived override must call this first and
            // then append its own reasons.
            CantCreateReasons.Clear();
            if (string.IsNullOrEmpty(Name))
                CantCreateReasons.Add(Language.GetItem("err35"));
            if (DataType is null)
                CantCreateReasons.Add(Language.GetItem("err36"));
            if (Group is null)
                CantCreateReasons.Add(Language.GetItem("err38"));

            // A parameter that cannot be created is unchecked automatically, so it will not be
            // submitted.
            if (CantCreateReasons.Any())
                IsChecked = false;
        }

        /// <summary>
        /// Установить группу без вызова его сетера.
        /// Это нужно, чтобы сетер не сработал после того, как пользователь уже выбрал другую группу.
        /// Например, при ручном вводе имени параметра происходит поиск параметра в параметрах модели, и "Группа параметра" устанавливается согласно этому параметру,
        /// но только в том случае, если пользователь не указал группу параметра ранее
        /// </summary>
        /// <param name="group">Новое значение</param>
        public void SetGroupWithoutSetter(ParameterGroupModel group)
        {
            // The flag is never reset, so after the first manual selection this method stays a
            // no-op for the lifetime of the object.
            if (_groupSetViaSetter)
                return;
            _group = group;
            // The backing field is written directly, which leaves _groupSetViaSetter false so
            // later automatic updates can still apply.
            OnPropertyChanged(nameof(Group));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(Name)
                or nameof(DataType)
                or nameof(Group)
                or nameof(IsCreateForInstance))
            {
                CheckValidFill();        
            }
        }
    }
}
