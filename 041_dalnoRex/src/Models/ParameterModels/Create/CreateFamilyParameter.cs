/*
 * Models a family parameter awaiting creation, on top of the shared create-parameter checks. It
 * owns a formula-and-value object whose change events are re-raised as Formula and ValueValue
 * notifications, so views bound to the flat properties update. Its fill check adds two family
 * rules, one about image data on instances and one about report parameters. Its visibility is
 * narrowed by three filter flags, each of which can only hide the row.
 */
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using dalnoRex.Abstractions;
using dalnoRex.Extensions;

namespace dalnoRex.Models.ParameterModels.Create
{
    /// <summary>
    /// Параметр семейства для создания
    /// </summary>
    public sealed class CreateFamilyParameter : CreateBaseParameter
    {
        private bool _reportParameter;
        /// <summary>
        /// The three visibility flags start true, so a new parameter is shown until a filter clears
        /// one.
        /// </summary>
        private bool _isVisibleByFormula = true;
        private bool _isVisibleByValue = true;
        private bool _isVisibleByReportParameter = true;

        /// <inheritdoc />
        public CreateFamilyParameter()
        {
            Value = new CreateFamilyParameterValue();
            Value.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(CreateFamilyParameterValue.Value))
                    OnPropertyChanged(nameof(ValueValue));
                else if (e.PropertyName == nameof(CreateFamilyParameterValue.Formula))
                    OnPropertyChanged(nameof(Formula));
            };
            
            // The base constructor runs no check, so this call fills CantCreateReasons at once;
            // with data type and group still null, at least those two reasons are recorded and
            // CanCreate starts false.
            CheckValidFill();
        }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public IFamilyParameterValue Value { get; }

        /// <summary>
        /// Путь к SPF файлу для создания параметра семейства
        /// </summary>
        public string SpfFile { get; set; }
        
        /// <summary>
        /// Формула
        /// </summary>
        public string Formula => Value.Formula;
        
        /// <summary>
        /// Видимость по формуле
        /// </summary>
        public bool IsVisibleByFormula
        {
            get => _isVisibleByFormula;
            set
            {
                if (_isVisibleByFormula == value)
                    return;

                _isVisibleByFormula = value;

                OnPropertyChanged(nameof(IsVisibleByFormula));
                // Changing any filter flag recomputes IsVisible immediately through the override
                // below.
                UpdateVisibility();
            }
        }
        
        /// <summary>
        /// Значение
        /// </summary>
        public string ValueValue => Value.Value;
        
        /// <summary>
        /// Видимость по значению
        /// </summary>
        public bool IsVisibleByValue
        {
            get => _isVisibleByValue;
            set
            {
                if (_isVisibleByValue == value)
                    return;

                _isVisibleByValue = value;

                OnPropertyChanged(nameof(IsVisibleByValue));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Параметр учитывает требования для отчетов
        /// </summary>
        public bool ReportParameter
        {
            get => _reportParameter;
            set
            {
                if (_reportParameter == value)
                    return;
                
                _reportParameter = value;
                
                OnPropertyChanged(nameof(ReportParameter));
                OnPropertyChanged(nameof(ReportParameterFilterString));
                
                // The base class rechecks only on Name, DataType, Group and IsCreateForInstance
                // changes, so this flag must trigger the check itself.
                CheckValidFill();
            }
        }

        /// <summary>
        /// Строчное представление для <see cref="ReportParameter"/>
        /// </summary>
        public string ReportParameterFilterString => Language.GetCommonItem(ReportParameter ? "yes" : "no");
        
        /// <summary>
        /// Видимость по параметру отчета
        /// </summary>
        public bool IsVisibleByReportParameter
        {
            get => _isVisibleByReportParameter;
            set
            {
                if (_isVisibleByReportParameter == value)
                    return;

                _isVisibleByReportParameter = value;

                OnPropertyChanged(nameof(IsVisibleByReportParameter));
                UpdateVisibility();
            }
        }

        /// <inheritdoc />
        public override void CheckValidFill()
        {
            base.CheckValidFill();
            // An image data type is accepted only for type parameters; on an instance parameter a
            // reason is added.
            if (DataType?.IsImage == true && IsCreateForInstance)
                CantCreateReasons.Add(Language.GetItem("err34"));

            if (ReportParameter)
            {
                // With ReportParameter set, the parameter must be an instance parameter and, when
                // a data type is chosen, that type must be among the report data types. A null
                // data type adds nothing here since the base check already reported it. The
                // message lists the allowed types by display name in ordinal order.
                if (!IsCreateForInstance
                    || (DataType is not null
                        && RevitTypesGuessExtensions.GetReportParameterDataTypes().All(t => !DataType.DataType.Equals(t))))
                {
                    CantCreateReasons.Add(
                        $"{Language.GetItem("err51")} {string.Join(", ", 
                            RevitTypesGuessExtensions.GetReportParameterDataTypes().Select(t => t.GetDisplayName()).OrderBy(s => s, new OrdinalStringComparer()))}");
                }
            }

            // As in the base check, a parameter that cannot be created is unchecked.
            if (CantCreateReasons.Any())
                IsChecked = false;
        }

        /// <inheritdoc />
        protected override void UpdateVisibility()
        {
            // The base result is applied first; each false flag then forces IsVisible to false, so
            // the row is shown only if the base allows it and all three flags are true.
            base.UpdateVisibility();
            if (!IsVisibleByFormula)
                IsVisible = false;
            if (!IsVisibleByValue)
                IsVisible = false;
            if (!IsVisibleByReportParameter)
                IsVisible = false;
        }
    }

    /// <summary>
    /// Модель свойства, содержащей формулу и значение
    /// </summary>
    public class CreateFamilyParameterValue : ObservableObject, IFamilyParameterValue
    {
        /// <summary>
        /// Pairs a formula with a plain value; the value is editable only while the formula is null
        /// or empty.
        /// </summary>
        private string _formula;
        private string _value;

        /// <inheritdoc />
        public string Formula
        {
            get => _formula;
            set
            {
                if (_formula == value)
                    return;

                _formula = value;

                OnPropertyChanged(nameof(Formula));
                // Entering or clearing a formula changes IsEnabledValue, so its change is raised
                // here too.
                OnPropertyChanged(nameof(IsEnabledValue));
            }
        }
        
        /// <inheritdoc />
        public string Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;

                _value = value;

                OnPropertyChanged(nameof(Value));
            }
        }

        /// <inheritdoc />
        public bool IsEnabledValue => string.IsNullOrEmpty(Formula);
    }
}
