/*
 * Holds the settings that both settings contexts share: which type parameters hold the template
 * and the result, whether result lines get list numbers and in what style, and whether a layer's
 * material name is read from a material parameter. Each property setter compares the new value
 * with the stored one and raises a change notification only when they differ, so bound views get
 * no redundant events. GetMaterialNameFromParameter reads the configured material parameter and
 * turns its value into text whatever its storage type. The XmlInclude attributes let the XML
 * serializer write and read SettingsContext and VolumeSettingsContext instances through a
 * BaseSettings-typed reference.
 */
using System.Globalization;
using evtaFen.Enum;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace evtaFen.Model
{
    [XmlInclude(typeof(SettingsContext))]
    [XmlInclude(typeof(VolumeSettingsContext))]
    public class BaseSettings : ObservableObject
    {
        /// <summary>
        /// Defaults to the plain number format and a dot-and-space separator. These are the two
        /// values that NumberingExceptFirst puts before each numbered line.
        /// </summary>
        private ListNumberFormat _listNumberFormat = ListNumberFormat.Number;
        private string _listNumberSeparator = ". ";
        /// <summary>
        /// Starts as an empty string rather than null, unlike the other string settings.
        /// </summary>
        private string _materialNameParameter = string.Empty;
        private string _templateParameter;
        private string _resultTypeParameter;
        private bool _useNumbering;
        private bool _takeMaterialNameFromParameter;

        /// <summary>
        /// Выбранный параметр шаблона
        /// </summary>
        public string TemplateParameter
        {
            get => _templateParameter;
            set
            {
                if (_templateParameter == value)
                    return;
                _templateParameter = value;
                OnPropertyChanged(nameof(TemplateParameter));
            }
        }

        /// <summary>
        /// Выбранный параметр результата
        /// </summary>
        public string ResultTypeParameter
        {
            get => _resultTypeParameter;
            set
            {
                if (_resultTypeParameter == value)
                    return;
                _resultTypeParameter = value;
                OnPropertyChanged(nameof(ResultTypeParameter));
            }
        }

        /// <summary>
        /// Использовать нумерацию
        /// </summary>
        public bool UseNumbering
        {
            get => _useNumbering;
            set
            {
                if (_useNumbering == value)
                    return;
                _useNumbering = value;
                OnPropertyChanged(nameof(UseNumbering));
            }
        }

        /// <summary>
        /// Формат списка нумерации
        /// </summary>
        public ListNumberFormat ListNumberFormat
        {
            get => _listNumberFormat;
            set
            {
                if (_listNumberFormat == value)
                    return;
                _listNumberFormat = value;
                OnPropertyChanged(nameof(ListNumberFormat));
            }
        }
        
        /// <summary>
        /// Разделитель нумерации
        /// </summary>
        public string ListNumberSeparator
        {
            get => _listNumberSeparator;
            set
            {
                if (_listNumberSeparator == value)
                    return;
                _listNumberSeparator = value;
                OnPropertyChanged(nameof(ListNumberSeparator));
            }
        }

        /// <summary>
        /// Флаг указывающий что наименование материала нужно получать из параметра
        /// </summary>
        public bool TakeMaterialNameFromParameter
        {
            get => _takeMaterialNameFromParameter;
            set
            {
                if (_takeMaterialNameFromParameter == value)
                    return;
                _takeMaterialNameFromParameter = value;
                OnPropertyChanged(nameof(TakeMaterialNameFromParameter));
            }
        }

        /// <summary>
        /// Параметр материала, хранящий наименование из которого формировать имя слоя
        /// </summary>
        public string MaterialNameParameter
        {
            get => _materialNameParameter;
            set
            {
                if (_materialNameParameter == value)
                    return;
                _materialNameParameter = value;
                OnPropertyChanged(nameof(MaterialNameParameter));
            }
        }

        /// <summary>
        /// Получить наименование материала из параметра
        /// </summary>
        /// <param name="material">Материал</param>
        public string GetMaterialNameFromParameter(Material material)
        {
            // A null material leaves param null, so the method returns an empty string instead of
            // failing. A material with no parameter of the configured name also gives an empty
            // string.
            Parameter param = null;
            if(material != null)
                param = material.LookupParameter(MaterialNameParameter);

            var result = string.Empty;
            if (param != null)
            {
                // The value is converted by storage type. A string parameter with no value gives
                // an empty string, and an integer uses its plain ToString. A double is the raw
                // value in Revit's internal units, formatted with the current culture, so 2.5
                // reads "2,5" under a comma-decimal culture. ElementId and any other storage type
                // give an empty string.
                result = param.StorageType switch
                {
                    StorageType.String => param.AsString() ?? string.Empty,
                    StorageType.Integer => param.AsInteger().ToString(),
                    StorageType.Double => param.AsDouble().ToString(CultureInfo.CurrentCulture),
                    _ => string.Empty
                };
            }

            return result;
        }
    }
}
