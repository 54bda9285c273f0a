namespace mprColorizer.Models
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Базовое условие. Наследник данного класса представляет собой группу условий. 
    /// То есть 1 Configuration содержит несколько Condition. 
    /// Один Condition может содержать 1 или несколько условий в своем фильтре
    /// </summary>
    [XmlInclude(typeof(StandardCondition))]
    [XmlInclude(typeof(ByParameterValuesCondition))]
    public abstract class BaseCondition : ObservableObject
    {
        /// <summary>
        /// Фильтр
        /// </summary>
        public abstract ElementApplyFilter ElementApplyFilter { get; set; }

        /// <summary>
        /// Keeps the debugger from showing the field twice next to the property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ColorizeZone _colorizeZone;
        
        /// <summary>
        /// Зона применения для условия чтобы смотреть элементы и проецировать их на различные виды
        /// </summary>
        public ColorizeZone ColorizeZone
        {
            get => _colorizeZone;
            set
            {
                // Assigning an equal value raises no change notification, which avoids needless UI
                // refreshes.
                if (_colorizeZone == value)
                    return;
                _colorizeZone = value;
                OnPropertyChanged();
            }
        }
    }
}
