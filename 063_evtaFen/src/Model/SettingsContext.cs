/*
 * Extends the shared settings with the parameters that flag reversed and variable-width results,
 * and with four format strings for standard, zero-thickness, variable-width and merged layer
 * lines. Clone builds a new instance by copying every base and own property through the setters,
 * so a configuration can be edited on a copy without touching the original. The format defaults
 * are built per instance from localized text.
 */
using ModPlusAPI;
using System.Xml.Serialization;
using ModPlusAPI.Abstractions;

namespace evtaFen.Model
{
    public class SettingsContext : BaseSettings, ICloneable<SettingsContext>
    {
        private string _reverseResultParameter;
        private string _variableWidthParameter;
        /// <summary>
        /// In this interpolated string the doubled braces survive as literal {0} and {1}. The
        /// stored default is therefore "{0} - {1} " followed by a localized unit suffix.
        /// </summary>
        private string _formatStandardLayer = $"{{0}} - {{1}} {Language.GetCommonItem("mm")}";
        /// <summary>
        /// By default a zero-thickness layer shows only placeholder 0.
        /// </summary>
        private string _formatZeroLayer = "{0}";
        /// <summary>
        /// Uses placeholder 2 where the standard format uses 1, so variable-width lines draw on a
        /// different format argument.
        /// </summary>
        private string _formatVariableWidthLayer = $"{{0}} - {{2}} {Language.GetCommonItem("mm")}";
        /// <summary>
        /// Built entirely from localized text, so any placeholders it contains come from the
        /// resource string.
        /// </summary>
        private string _formatMergedLayer = $"{Language.GetItem("t63")} {Language.GetCommonItem("mm")}";

        /// <summary>
        /// Copies property by property. A property added to this class or to BaseSettings must also
        /// be added to this initializer, or clones will silently fall back to its default.
        /// </summary>
        public SettingsContext Clone()
        {
            return new SettingsContext
            {
                TemplateParameter = TemplateParameter,
                ResultTypeParameter = ResultTypeParameter,
                UseNumbering = UseNumbering,
                ListNumberFormat = ListNumberFormat,
                ListNumberSeparator = ListNumberSeparator,
                TakeMaterialNameFromParameter = TakeMaterialNameFromParameter,
                MaterialNameParameter = MaterialNameParameter,
                ReverseResultParameter = ReverseResultParameter,
                VariableWidthParameter = VariableWidthParameter,
                FormatStandardLayer = FormatStandardLayer,
                FormatZeroLayer = FormatZeroLayer,
                FormatVariableWidthLayer = FormatVariableWidthLayer,
                FormatMergedLayer = FormatMergedLayer
            };
        }

        /// <summary>
        /// Параметр признака реверса
        /// </summary>
        public string ReverseResultParameter
        {
            get => _reverseResultParameter;
            set
            {
                if (_reverseResultParameter == value)
                    return;
                _reverseResultParameter = value;
                OnPropertyChanged(nameof(ReverseResultParameter));
            }
        }

        /// <summary>
        /// Параметр признака переменной ширины
        /// </summary>
        public string VariableWidthParameter
        {
            get => _variableWidthParameter;
            set
            {
                if (_variableWidthParameter == value)
                    return;
                _variableWidthParameter = value;
                OnPropertyChanged(nameof(VariableWidthParameter));
            }
        }

        /// <summary>
        /// Формат обычного слоя
        /// </summary>
        public string FormatStandardLayer
        {
            get => _formatStandardLayer;
            set
            {
                if (_formatStandardLayer == value)
                    return;
                _formatStandardLayer = value;
                OnPropertyChanged(nameof(FormatStandardLayer));
            }
        }

        /// <summary>
        /// Формат нулевого слоя (если толщина = 0)
        /// </summary>
        public string FormatZeroLayer
        {
            get => _formatZeroLayer;
            set
            {
                if (_formatZeroLayer == value)
                    return;
                _formatZeroLayer = value;
                OnPropertyChanged(nameof(FormatZeroLayer));
            }
        }

        /// <summary>
        /// Формат слоя переменной ширины
        /// </summary>
        public string FormatVariableWidthLayer
        {
            get => _formatVariableWidthLayer;
            set
            {
                if (_formatVariableWidthLayer == value)
                    return;
                _formatVariableWidthLayer = value;
                OnPropertyChanged(nameof(FormatVariableWidthLayer));
            }
        }

        /// <summary>
        /// Формат группы слоев одного материала
        /// </summary>
        public string FormatMergedLayer
        {
            get => _formatMergedLayer;
            set
            {
                if (_formatMergedLayer == value)
                    return;
                _formatMergedLayer = value;
                OnPropertyChanged(nameof(FormatMergedLayer));
            }
        }
    }
}
