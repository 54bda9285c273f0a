/*
 * Holds numbering options as bindable properties, where each setter stores a new value and raises
 * a change notification only when the value actually differs. The housing, section and parameter
 * flags also re-announce the derived delimiter visibility, because that property is computed from
 * them and has no setter of its own. Two group objects carry per-level enable, end-to-end and sort
 * options. Clone builds a separate copy with fresh group instances, so editing the copy leaves the
 * original untouched.
 */
using dorsaNix.Enums;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    public class NumberingSettings : ObservableObject, ICloneable<NumberingSettings>
    {
        /// <summary>
        /// Backing fields for the notifying properties; the enum fields start at their type's zero
        /// value.
        /// </summary>
        private NumberingDirection _numberingDirection;
        private NumberingStart _numberingStart;
        private bool _resetNumberForEachLevel;
        private string _housingParameterName;
        private bool _housingToNumber;
        private string _sectionParameterName;
        private bool _sectionToNumber;
        private bool _parameterToNumber;
        private string _parameterToNumberName;
        /// <summary>
        /// Defaults: the starting number is the text "1" and the delimiter is "-"; InitNumber is
        /// kept as a string, not a number.
        /// </summary>
        private string _initNumber = "1";
        private string _delimiter = "-";

        public NumberingDirection NumberingDirection
        {
            get => _numberingDirection;
            set
            {
                // Equal values return early so bound views get no redundant change events; every
                // notifying setter in this class follows this pattern.
                if (_numberingDirection == value)
                    return;
                _numberingDirection = value;
                OnPropertyChanged(nameof(NumberingDirection));
            }
        }

        public NumberingStart NumberingStart
        {
            get => _numberingStart;
            set
            {
                if (_numberingStart == value)
                    return;
                _numberingStart = value;
                OnPropertyChanged(nameof(NumberingStart));
            }
        }

        public string InitNumber
        {
            get => _initNumber;
            set
            {
                // String == compares text, so assigning an equal string raises nothing, while null
                // and an empty string count as different.
                if (_initNumber == value)
                    return;
                _initNumber = value;
                OnPropertyChanged(nameof(InitNumber));
            }
        }

        public bool ResetNumberForEachLevel
        {
            get => _resetNumberForEachLevel;
            set
            {
                if (_resetNumberForEachLevel == value)
                    return;
                _resetNumberForEachLevel = value;
                OnPropertyChanged(nameof(ResetNumberForEachLevel));
            }
        }

        public string HousingParameterName
        {
            get => _housingParameterName;
            set
            {
                if (_housingParameterName == value)
                    return;
                _housingParameterName = value;
                OnPropertyChanged(nameof(HousingParameterName));
            }
        }

        public bool HousingToNumber
        {
            get => _housingToNumber;
            set
            {
                if (_housingToNumber == value)
                    return;
                _housingToNumber = value;
                OnPropertyChanged(nameof(HousingToNumber));
                // IsVisibleDelimiter is computed from this flag, so its notification is raised
                // here too; without it, a binding to IsVisibleDelimiter would keep showing the
                // stale value.
                OnPropertyChanged(nameof(IsVisibleDelimiter));
            }
        }

        public string SectionParameterName
        {
            get => _sectionParameterName;
            set
            {
                if (_sectionParameterName == value)
                    return;
                _sectionParameterName = value;
                OnPropertyChanged(nameof(SectionParameterName));
            }
        }

        public bool SectionToNumber
        {
            get => _sectionToNumber;
            set
            {
                if (_sectionToNumber == value)
                    return;
                _sectionToNumber = value;
                OnPropertyChanged(nameof(SectionToNumber));
                OnPropertyChanged(nameof(IsVisibleDelimiter));
            }
        }

        public bool ParameterToNumber
        {
            get => _parameterToNumber;
            set
            {
                if (_parameterToNumber == value)
                    return;
                _parameterToNumber = value;
                OnPropertyChanged(nameof(ParameterToNumber));
                OnPropertyChanged(nameof(IsVisibleDelimiter));
            }
        }

        public string ParameterToNumberName
        {
            get => _parameterToNumberName;
            set
            {
                if (value == _parameterToNumberName)
                    return;
                _parameterToNumberName = value;
                OnPropertyChanged(nameof(ParameterToNumberName));
            }
        }

        public string Delimiter
        {
            get => _delimiter;
            set
            {
                if (_delimiter == value)
                    return;
                _delimiter = value;
                OnPropertyChanged(nameof(Delimiter));
            }
        }

        /// <summary>
        /// True when any of the three flags is on; for example, only SectionToNumber set gives
        /// true, and all three off gives false.
        /// </summary>
        public bool IsVisibleDelimiter => HousingToNumber || SectionToNumber || ParameterToNumber;

        /// <summary>
        /// Plain auto property, so unlike the properties above, reassigning it raises no change
        /// notification.
        /// </summary>
        public UsedParameterDto NumerateTargetParameter { get; set; }

        /// <summary>
        /// Both groups start as new instances, which Clone relies on when it calls their Clone
        /// without a null check.
        /// </summary>
        public NumerateGroupParameter HousingGroup { get; set; } = new NumerateGroupParameter();

        public NumerateGroupParameter SectionGroup { get; set; } = new NumerateGroupParameter();

        /// <summary>
        /// Copies values through the setters of a new object. The groups are rebuilt through their
        /// own Clone. The target parameter is cloned only when it is not null, and the copy gets
        /// null otherwise.
        /// </summary>
        public NumberingSettings Clone()
        {
            return new NumberingSettings
            {
                NumberingDirection = NumberingDirection,
                NumberingStart = NumberingStart,
                InitNumber = InitNumber,
                ResetNumberForEachLevel = ResetNumberForEachLevel,
                HousingParameterName = HousingParameterName,
                HousingToNumber = HousingToNumber,
                SectionParameterName = SectionParameterName,
                SectionToNumber = SectionToNumber,
                ParameterToNumber = ParameterToNumber,
                ParameterToNumberName = ParameterToNumberName,
                Delimiter = Delimiter,
                HousingGroup = HousingGroup.Clone(),
                SectionGroup = SectionGroup.Clone(),
                NumerateTargetParameter = NumerateTargetParameter?.Clone()
            };
        }
    }
}
