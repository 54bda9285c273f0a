namespace dalnoRex.Extensions;

using System;
using Autodesk.Revit.DB;

/// <summary>
/// Extensions for Parameter
/// </summary>
public static class ParameterExtensions
{
    /// <summary>
    /// Gets parameter value
    /// </summary>
    /// <param name="param">Parameter</param>
    /// <param name="digits">Rounded. Ignored if storage type is String.</param>
    /// <param name="getFeet">Receive in internal units (Feet)</param>
    /// <returns>
    /// Double if parameter has StorageType.Double;
    /// Integer if parameter has StorageType.Integer;
    /// Bool if parameter has StorageType.Integer and it is bool or YesNo parameter type;
    /// String if parameter has StorageType.String
    /// ElementId if parameter has StorageType.ElementId
    /// </returns>
    public static object GetParameterValue(this Parameter param, int digits = 4, bool getFeet = false)
    {
        if (param == null)
            return null;
        
        object value = null;
        switch (param.StorageType)
        {
            case StorageType.String:
                // An unset string parameter gives "" rather than null.
                value = param.AsString() ?? string.Empty;
                break;
            case StorageType.Double:
                try
                {
                    // Rounding is applied after conversion, so digits count in display units. For
                    // example, 3.28084 ft in metres with digits 4 gives 1.0.
                    value = getFeet
                        ? Math.Round(param.AsDouble(), digits)
                        : Math.Round(UnitUtils.ConvertFromInternalUnits(param.AsDouble(), param.GetUnitTypeId()),
                            digits);
                }
                // UnitTypeId == UnitType.UT_Custom
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    value = Math.Round(UnitUtils.ConvertFromInternalUnits(param.AsDouble(), UnitTypeId.General),
                        digits);
                }

                break;
            case StorageType.Integer:
                // An Integer parameter with no value reads as 0, so it cannot be told apart from a
                // stored zero.
                value = param.HasValue ? param.AsInteger() : 0;
                break;
            case StorageType.ElementId:
                value = param.HasValue ? param.AsElementId() : ElementId.InvalidElementId;
                break;
            case StorageType.None:
                value = param.AsValueString() ?? string.Empty;
                break;
        }

        return value;
    }

    /// <summary>
    /// Set parameter value
    /// </summary>
    /// <param name="parameter">Parameter</param>
    /// <param name="value">Value to be assigned</param>
    /// <returns>True after success</returns>
    public static bool SetParameterValue(this Parameter parameter, object value)
    {
        if (parameter == null || parameter.IsReadOnly)
            return false;
        switch (parameter.StorageType)
        {
            case StorageType.String:
                // Any object is accepted here through ToString. A null value throws instead of
                // returning false.
                return parameter.Set(value.ToString());
            case StorageType.Integer:
                // No implicit conversions are made: a boxed long, or a bool for a Yes/No
                // parameter, returns false.
                if (value is not int val)
                    return false;
                return parameter.Set(val);
            case StorageType.Double:
                if (value is not double dVal)
                    return false;
                // The input is taken as being in the parameter's display units and is converted to
                // internal units before it is stored.
                return parameter.Set(UnitUtils.ConvertToInternalUnits(dVal, parameter.GetUnitTypeId()));
            case StorageType.ElementId:
                if (value is not ElementId elId)
                    return false;
                return parameter.Set(elId);
        }

        return false;
    }

    /// <summary>
    /// Sets parameter value from string
    /// </summary>
    /// <param name="parameter">Parameter</param>
    /// <param name="value">New value</param>
    public static void SetParameterValueFromString(this Parameter parameter, string value)
    {
        // A null parameter throws here, unlike the other setters, and storage types not handled
        // below are left unchanged.
        switch (parameter.StorageType)
        {
            case StorageType.String:
                parameter.Set(value);
                break;
            case StorageType.Integer:
                // Text that is not a plain integer is handed to SetValueString, so that formatted
                // values can still be parsed.
                if (int.TryParse(value, out int intValue))
                    parameter.Set(intValue);
                else
                    parameter.SetValueString(value);
                break;
            case StorageType.Double:
                if (!parameter.SetValueString(value))
                {
                    // Возможно, в значении параметра точка или запятая
                    // Поэтому меняем её на противоположную
                    value = value.Contains(",") ? value.Replace(",", ".") : value.Replace(".", ",");
                    parameter.SetValueString(value);
                }

                break;
        }
    }

    /// <summary>
    /// Performs the check that such a parameter exists in the project
    /// </summary>
    /// <param name="parameter">Shared parameter</param>
    /// <returns>True if binding exists</returns>
    public static bool BindingExists(this SharedParameterElement parameter)
    {
        try
        {
            return parameter.Document.ParameterBindings.Contains(parameter.GetDefinition());
        }
        catch (Exception exception)
        {
            // The error is rethrown with the element id added, and the original exception is kept
            // only by its message.
            throw new Exception(
                $"Failed to check exist binding of shared parameter {parameter.Id}. Exception: {exception.Message}");
        }
    }
}
