namespace dorsaNix.Utils;

using System;
using System.Linq;
using Autodesk.Revit.DB;
using Enums;
using RenbeRia.Utils;
using ModPlusAPI;
using Models;

/// <summary>
/// Parameter extensions
/// </summary>
public static class ParameterExtensions
{
    /// <summary>
    /// Get parameter value as string
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="usedParameter">Parameter</param>
    /// <returns>Value as string</returns>
    public static string GetParameterValueString(this Element element, UsedParameter usedParameter)
    {
        // A non-empty GUID takes priority and the name is then ignored, so a wrong GUID yields
        // null even when a parameter with that name exists.
        if (usedParameter.Guid != Guid.Empty)
            return
                GetParameterValueString(
                    element.get_Parameter(usedParameter.Guid) ?? FindByGuidWithIteration(element, usedParameter.Guid));

        return GetParameterValueString(element.LookupParameter(usedParameter.Name));
    }

    /// <summary>
    /// Get parameter value as string
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="keyName">GUID keyName from json file</param>
    /// <returns>Value parameter as string</returns>
    public static string GetParameterValueString(this Element element, ParameterKeyName keyName)
    {
        var parameter = element.GetParameterByKeyName(keyName);
        return GetParameterValueString(parameter);
    }

    /// <summary>
    /// Get parameter value as string
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="parameterName">The name of the parameter defined using LookupParameter or GetParameters </param>
    /// <returns>Value parameter as string</returns>
    public static string GetParameterValueString(this Element element, string parameterName)
    {
        Parameter parameter = element.LookupParameter(parameterName);
        return GetParameterValueString(parameter);
    }

    /// <summary>
    /// Get parameter value as string
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="builtInParameter">Revit built-in parameter</param>
    /// <returns>Value parameter as string</returns>
    public static string GetParameterValueString(this Element element, BuiltInParameter builtInParameter)
    {
        Parameter parameter = element.get_Parameter(builtInParameter);
        return GetParameterValueString(parameter);
    }

    /// <summary>
    /// Get value as double
    /// </summary>
    /// <param name="element"></param>
    /// <param name="keyName">GUID keyName from json file</param>
    /// <returns></returns>
    public static double GetParameterDoubleValue(this Element element, ParameterKeyName keyName)
    {
        // A missing parameter reads as 0, unlike the string overload below, which returns NaN;
        // callers cannot tell absent from zero here.
        return element.GetParameterByKeyName(keyName)?.AsDouble() ?? 0;
    }

    /// <summary>
    /// Get value as double
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="identifier">GUID (for shared parameters) or parameter name</param>
    /// <returns></returns>
    public static double GetParameterDoubleValue(this Element element, string identifier)
    {
        Parameter parameter = element.GetParameter(identifier);
        // NaN marks both "not found" and "not a double", so callers must test with double.IsNaN
        // rather than comparing to 0.
        return parameter != null && parameter.StorageType == StorageType.Double
            ? parameter.AsDouble()
            : double.NaN;
    }

    /// <summary>
    /// Get boolean value
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="keyName">GUID keyName from json file</param>
    /// <returns></returns>
    public static bool GetParameterBooleanValue(this Element element, ParameterKeyName keyName)
    {
        var value = element.GetParameterByKeyName(keyName)?.AsInteger();
        // Only exactly 1 counts as true; a missing parameter or any other integer reads as false.
        return value.HasValue && value.Value == 1;
    }

    /// <summary>
    /// Get parameter by keyName
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="keyName">GUID keyName from json file</param>
    /// <returns>The parameter</returns>
    public static Parameter GetParameterByKeyName(this Element element, ParameterKeyName keyName)
    {
        var guid = App.GetParameterGuid(keyName);
        return element.get_Parameter(guid) ?? FindByGuidWithIteration(element, guid);
    }

    /// <summary>
    /// Получает параметр экземпляра
    /// </summary>
    /// <param name="element">Revit element</param>
    /// <param name="identifier">GUID (for shared parameters), parameter name or BuiltInParameter name</param>
    /// <returns>Parameter</returns>
    public static Parameter GetParameter(this Element element, string identifier)
    {
        if (element == null)
            return null;

        Guid? sharedParameter = null;
        BuiltInParameter? builtIn = null;

        // One identifier may parse as both a GUID and a BuiltInParameter name, so both are kept
        // and each parameter is tested against all three forms.
        if (Guid.TryParse(identifier, out Guid g))
            sharedParameter = g;

        if (Enum.TryParse(identifier, out BuiltInParameter bip))
            builtIn = bip;

        // Parameters without a Definition are skipped because the built-in and name checks below
        // dereference it.
        foreach (var p in element.Parameters.OfType<Parameter>().Where(p => p.Definition != null))
        {
            if (p.IsShared && sharedParameter.HasValue && p.GUID == sharedParameter.Value)
                return p;

            // Built-in parameters carry negative ids, which keeps a project parameter with a
            // matching name from taking this branch.
            if (p.Id.IsNegative() && builtIn.HasValue && p.Definition is InternalDefinition d &&
                d.BuiltInParameter == builtIn.Value)
                return p;

            // The first parameter in iteration order whose name matches wins, so duplicates by
            // name resolve by that order.
            if (p.Definition.Name == identifier)
                return p;
        }

        // Final attempt when the loop finds nothing; it may still return null.
        return element.LookupParameter(identifier);
    }

    private static Parameter FindByGuidWithIteration(this Element element, Guid guid)
    {
        foreach (Parameter parameter in element.Parameters.OfType<Parameter>())
        {
            if (parameter.IsShared && parameter.GUID == guid)
                return parameter;
        }

        return null;
    }

    /// <summary>
    /// The parameter is a <see cref="SpecTypeId"/>.Area
    /// </summary>
    /// <param name="parameter">Parameter</param>
    /// <returns></returns>
    public static bool IsAreaParameter(this Parameter parameter)
    {
        if (parameter?.Definition == null)
            return false;

        if (parameter.StorageType != StorageType.Double)
            return false;

        // Only double-stored parameters of the Area spec qualify; length or volume doubles return
        // false.
        return parameter.Definition.GetDataType() == SpecTypeId.Area;
    }

    private static string GetParameterValueString(Parameter parameter)
    {
        // Null means the parameter was not found; an empty string means it exists but has no
        // value, and callers rely on this difference.
        return parameter is null
            ? null
            : !parameter.HasValue
                ? string.Empty
                : parameter.StorageType switch
                {
                    StorageType.String => parameter.AsString(),
                    StorageType.Integer => parameter.AsValueString(),
                    StorageType.Double => parameter.AsValueString(),
                    StorageType.ElementId => parameter.AsValueString(),
                    _ => throw new ArgumentOutOfRangeException()
                };
    }
}
