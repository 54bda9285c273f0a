/*
 * Holds the settings of one part of a composite number and the position data the owning
 * configuration gives it. Step, Limit and ChangeMode are the settings that get serialized. Number,
 * StartValue and IsLast are XML-ignored and are written only through SetPosition. Each setter
 * returns early on an equal value and otherwise raises notifications, including for the derived
 * DisplayName, IsEnabledChangeMode and EffectiveChangeMode. EffectiveChangeMode reports EachNumber
 * for the last part but keeps the stored ChangeMode, which applies again once the part is no
 * longer last.
 */
namespace mprNumbering.Models
{
    using System.Xml.Serialization;
    using ModPlusAPI.Mvvm;
    using Enums;

    /// <summary>
    /// Номер 
    /// </summary>
    public class NumberPart : ObservableObject
    {
        private int _step = 1;
        private string _limit;
        private PartChangeMode _changeMode = PartChangeMode.AfterNextPartLimit;
        private int _number;
        private string _startValue;
        private bool _isLast;

        /// <summary>
        /// Шаг
        /// </summary>
        public int Step
        {
            get => _step;
            set
            {
                // Values below 1, zero and negatives included, are clamped to 1 before the
                // equality check, so Step is at least 1; setting -5 while Step is 1 raises no
                // notification.
                if (value < 1)
                    value = 1;
                if (_step == value)
                    return;
                _step = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Лимит
        /// </summary>
        public string Limit
        {
            get => _limit;
            set
            {
                if (_limit == value)
                    return;
                _limit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Правило изменения
        /// </summary>
        public PartChangeMode ChangeMode
        {
            get => _changeMode;
            set
            {
                if (_changeMode == value)
                    return;
                _changeMode = value;
                OnPropertyChanged();
                // EffectiveChangeMode is derived from ChangeMode, so bindings to it are notified
                // too; for a last part its reported value stays EachNumber.
                OnPropertyChanged(nameof(EffectiveChangeMode));
            }
        }

        /// <summary>
        /// Позиция 
        /// </summary>
        [XmlIgnore]
        public int Number
        {
            get => _number;
            private set
            {
                if (_number == value)
                    return;
                _number = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Значение старта
        /// </summary>
        [XmlIgnore]
        public string StartValue
        {
            get => _startValue;
            private set
            {
                if (_startValue == value)
                    return;
                _startValue = value;
                OnPropertyChanged();
                // DisplayName has no setter and wraps StartValue in braces (StartValue "A" gives
                // "{A}"), so its notification has to be raised here.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Имя для пользовательского интерфейса
        /// </summary>
        [XmlIgnore]
        public string DisplayName => "{" + StartValue + "}";

        /// <summary>
        /// Последний
        /// </summary>
        [XmlIgnore]
        public bool IsLast
        {
            get => _isLast;
            private set
            {
                if (_isLast == value)
                    return;
                _isLast = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsEnabledChangeMode));
                // Both derived properties depend only on IsLast and ChangeMode, so flipping IsLast
                // must refresh them.
                OnPropertyChanged(nameof(EffectiveChangeMode));
            }
        }

        /// <summary>
        /// Доступно выбирать правило изменения
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledChangeMode => !IsLast;

        /// <summary>
        /// Фактическое правило изменения; последняя часть всегда меняется на следующем такте.
        /// </summary>
        [XmlIgnore]
        public PartChangeMode EffectiveChangeMode
        {
            get => IsLast ? PartChangeMode.EachNumber : ChangeMode;
            set
            {
                // Writes to the last part are dropped, so its stored ChangeMode survives and takes
                // effect again if a later mask leaves this part non-last.
                if (!IsLast)
                    ChangeMode = value;
            }
        }

        /// <summary>
        /// Called from the configuration's mask synchronization with a 1-based position; each of
        /// the three setters notifies only if its value actually differs.
        /// </summary>
        internal void SetPosition(int number, string startValue, bool isLast)
        {
            Number = number;
            StartValue = startValue;
            IsLast = isLast;
        }
    }
}
