/*
 * Presents a Revit global parameter through the plugin's IParameter interface as a read-only
 * value. The value is fetched once in the constructor. Its storage type is derived from the
 * value's runtime type and cached. Value turns it into display text: strings as they are, integers
 * as digits, doubles in display units, and element ids as the referenced element's name. HasValue,
 * GetIntegerValue and every Set method throw NotSupportedException.
 */
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Services;
using ModPlusAPI;
using RenbeRia;
using System;
using System.Diagnostics;

namespace belviRex.Models.Wrappers
{
    internal class GlobalParameterWrapper : IParameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GlobalParameter _globalParameter;

        /// <summary>
        /// Snapshot taken at construction; later changes to the global parameter are not seen by
        /// this wrapper.
        /// </summary>
        private readonly ParameterValue _parameterValue;

        /// <summary>
        /// Computed on first access and then kept, since _parameterValue never changes.
        /// </summary>
        private StorageType? _storageType;

        public GlobalParameterWrapper(GlobalParameter globalParameter)
        {
            _globalParameter = globalParameter;
            _parameterValue = _globalParameter.GetValue();
            Name = _globalParameter.Name;
        }

        public string Name { get; }

        public Guid Guid => Guid.Empty;

        public BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;

        public StorageType StorageType
        {
            get
            {
                if (_storageType.HasValue)
                    return _storageType.Value;

                // Value types not listed here map to StorageType.None.
                if (_parameterValue is StringParameterValue)
                    _storageType = StorageType.String;
                else if (_parameterValue is IntegerParameterValue)
                    _storageType = StorageType.Integer;
                else if (_parameterValue is DoubleParameterValue)
                    _storageType = StorageType.Double;
                else if (_parameterValue is ElementIdParameterValue)
                    _storageType = StorageType.ElementId;
                else
                    _storageType = StorageType.None;

                return _storageType.Value;
            }
        }

        /// <summary>Есть ли значение параметра</summary>
        /// <exception cref="NotSupportedException"></exception>
        public bool HasValue
        {
            get => throw new NotSupportedException(Language.GetItem("err78"));
        }

        public string Value
        {
            get
            {
                if (_parameterValue is StringParameterValue stringParameter)
                    return stringParameter.Value;
                
                if (_parameterValue is IntegerParameterValue intParameter)
                    return intParameter.Value.ToString();
                
                if (_parameterValue is DoubleParameterValue doubleParameter)
                {
                    // With a definition, the value is converted from internal units into the unit
                    // that the document's display system, imperial or metric, uses for this data
                    // type.
                    var definition = _globalParameter.GetDefinition();
                    if (definition is not null)
                    {
                        var unitTypeId = new Units(_globalParameter.Document.DisplayUnitSystem == DisplayUnit.IMPERIAL
                            ? UnitSystem.Imperial
                            : UnitSystem.Metric).GetFormatOptions(definition.GetDataType()).GetUnitTypeId();

                        // Rounded to six decimals and printed with only optional digits, so
                        // trailing zeros vanish: 2.5 prints as 2.5 and 3.0 as 3. The decimal
                        // separator comes from Utils.GetCultureInfo.
                        return Math.Round(UnitUtils.ConvertFromInternalUnits(doubleParameter.Value, unitTypeId), 6)
                            .ToString("0.###############", Utils.GetCultureInfo());
                    }

                    // Without a definition, the raw internal value is printed the same way but
                    // without unit conversion.
                    var value = Math.Round(doubleParameter.Value, 6);
                    return value.ToString("0.###############", Utils.GetCultureInfo());
                }
                
                if (_parameterValue is ElementIdParameterValue elementIdParameter)
                {
                    // The id is resolved in the active UI document; an id that doesn't resolve
                    // falls through to an empty string.
                    var element = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(elementIdParameter.Value);
                    if (element is not null)
                        return element.Name;
                }
                
                // Also returned for values of a type not matched above.
                return string.Empty;
            }
        }

        /// <summary>
        /// There is no separate formatted form, so both properties read the same text.
        /// </summary>
        public string AsValueString => Value;

        /// <summary>Возвращает целое значение параметра (если тип параметра - да/нет - 1/0)</summary>
        /// <exception cref="NotSupportedException"></exception>
        public int? GetIntegerValue()
        {
            throw new NotSupportedException();
        }

        /// <summary>Устанавливает значение параметра</summary>
        /// <param name="value">Значение параметра, которое должно быть устанволено в качесве значения параметра конкретного семейства</param>
        /// <returns>Значение успешности установки параметра
        /// <para>true - значение параметра успешно устновлено</para>
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Set(string value)
        {
            throw new NotSupportedException(Language.GetItem("err76"));
        }

        /// <summary>Устанавливает значение параметра</summary>
        /// <param name="value">Значение параметра, которое должно быть устанволено в качесве значения параметра конкретного семейства</param>
        /// <returns>Значение успешности установки параметра
        /// <para>true - значение параметра успешно устновлено</para>
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Set(int value)
        {
            throw new NotSupportedException(Language.GetItem("err76"));
        }

        /// <summary>Устанавливает значение параметра-ссылки</summary>
        /// <param name="value">Значение параметра, которое должно быть устанволено в качесве значения параметра конкретного семейства</param>
        /// <returns>Результат изменения</returns>
        /// <exception cref="NotSupportedException"></exception>
        public ProcessResultType SetReference(string value, Services.ReferenceCache cache)
        {
            throw new NotSupportedException(Language.GetItem("err76"));
        }
    }
}
