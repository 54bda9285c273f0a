using System.Xml.Serialization;
using Autodesk.Revit.DB;
using RenbeRia.Utils.Internal;
using ModPlusAPI.Mvvm;

namespace RenbeRia.Models
{
    /// <summary>
    /// Параметр для обработки по категории
    /// </summary>
    public class DisplayParameter : ObservableObject, ModPlusAPI.Abstractions.ICloneable<DisplayParameter>
    {
        /// <summary>
        /// New parameters are visible by default, including ones loaded from XML through the empty
        /// constructor.
        /// </summary>
        private bool _visible = true;

        /// <summary>
        /// Описание параметра
        /// </summary>
        [XmlIgnore]
        public string Description { get; private set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
        /// </summary>
        public DisplayParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public DisplayParameter(string name)
        {
            Name = name;
            // ToUpper depends on the current culture. A null name throws.
            NameUpper = name.ToUpper();
            Key = string.Empty;
            Description = SpecificParameterHelper.GetDescription(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="key">Ключ</param>
        public DisplayParameter(string name, string key)
        {
            Name = name;
            NameUpper = name.ToUpper();
            Key = key;
            Description = SpecificParameterHelper.GetDescription(name);
        }

        /// <summary>
        /// Создать новый экземпляр <see cref="DisplayParameter"/> на основе параметра Revit
        /// </summary>
        /// <param name="parameter"></param>
        public DisplayParameter(Parameter parameter)
        {
            // The key is the shared parameter GUID, else the BuiltInParameter name, else empty.
            // The description is not filled in by this constructor.
            Name = parameter.Definition.Name;
            NameUpper = Name.ToUpper();
            StorageType = parameter.StorageType;
            if (parameter.IsShared)
            {
                Key = parameter.GUID.ToString();
            }
            else
            {
                if (parameter.Definition is InternalDefinition internalDefinition
                    && internalDefinition.BuiltInParameter != BuiltInParameter.INVALID)
                {
                    Key = internalDefinition.BuiltInParameter.ToString();
                }
                else
                {
                    Key = string.Empty;
                }
            }
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Upper version of Name
        /// </summary>
        public string NameUpper { get; }

        /// <summary>
        /// Ключ. Может быть GUID или BuiltInParameter
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Видимый
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                // Raises PropertyChanged only on a real change.
                if (_visible == value) return;
                _visible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип параметра на основе <see cref="Autodesk.Revit.DB.StorageType"/>
        /// </summary>
        [XmlIgnore]
        public StorageType? StorageType { get; private set; }

        /// <summary>
        /// Есть ключ?
        /// </summary>
        public bool HasKey => !string.IsNullOrEmpty(Key);

        /// <summary>
        /// Разрешен выбор по ключу.
        /// </summary>
        [XmlIgnore]
        internal bool CanSelectParameterKey { get; set; }

        /// <summary>Clone this instance</summary>
        /// <returns>The <see cref="DisplayParameter"/></returns>
        public DisplayParameter Clone() =>
            new DisplayParameter(Name, Key)
            {
                Visible = Visible,
                Description = Description,
                StorageType = StorageType
            };

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Throws when Key is null, which the empty constructor leaves it as.
            return Name.GetHashCode() * Key.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is DisplayParameter o
                   && Name == o.Name
                   && Key == o.Key;
        }
    }
}
