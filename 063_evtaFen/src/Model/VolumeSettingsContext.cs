/*
 * Holds the layer-volume settings that are added on top of those inherited from BaseSettings: the
 * instance parameter that receives the result, the format of one layer line, and how thickness is
 * rounded. Each setter returns early when the value is unchanged. Otherwise it stores the value
 * and raises a change notification with the property's name, so bindings refresh only on real
 * changes. Clone builds a new instance and assigns it every inherited setting and these three.
 */
using evtaFen.Enum;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace evtaFen.Model
{
    /// <summary>
    /// Настройки объемов слоев: параметр экземпляра для результата, формат строки слоя ({0} - материал, {1} - объем,
    /// {2} - толщина) и округление толщины
    /// </summary>
    public class VolumeSettingsContext : BaseSettings, ICloneable<VolumeSettingsContext>
    {
        private string _resultInstanceParameter;
        /// <summary>
        /// Doubled braces in an interpolated string come out as single ones. The default is
        /// therefore "{0} - {1} " followed by the localized unit for "m3", which uses the material
        /// and the volume but not the thickness placeholder {2}.
        /// </summary>
        private string _format = $"{{0}} - {{1}} {Language.GetCommonItem("m3")}";
        /// <summary>
        /// New instances and clones start from half-centimetre rounding until RoundType is set.
        /// </summary>
        private RoundType _roundType = RoundType.HalfCentimeter;

        public string ResultInstanceParameter
        {
            get => _resultInstanceParameter;
            set
            {
                if (_resultInstanceParameter == value)
                    return;
                _resultInstanceParameter = value;
                OnPropertyChanged(nameof(ResultInstanceParameter));
            }
        }

        public string Format
        {
            get => _format;
            set
            {
                if (_format == value)
                    return;
                _format = value;
                OnPropertyChanged(nameof(Format));
            }
        }

        public RoundType RoundType
        {
            get => _roundType;
            set
            {
                if (_roundType == value)
                    return;
                _roundType = value;
                OnPropertyChanged(nameof(RoundType));
            }
        }

        public VolumeSettingsContext Clone()
        {
            // Assigning through the public setters means each of the three local properties raises
            // a notification on the new instance only when the copied value differs from that
            // property's default.
            return new VolumeSettingsContext
            {
                TemplateParameter = TemplateParameter,
                ResultTypeParameter = ResultTypeParameter,
                UseNumbering = UseNumbering,
                ListNumberFormat = ListNumberFormat,
                ListNumberSeparator = ListNumberSeparator,
                TakeMaterialNameFromParameter = TakeMaterialNameFromParameter,
                MaterialNameParameter = MaterialNameParameter,
                ResultInstanceParameter = ResultInstanceParameter,
                Format = Format,
                RoundType = RoundType
            };
        }
    }
}
