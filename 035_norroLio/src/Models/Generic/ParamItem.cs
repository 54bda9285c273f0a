/*
 * Turns a Revit parameter into a flat snapshot: its name, its origin (shared, built-in or
 * project), its id, a data-type tag and a display string. The constructor reads everything once,
 * so later changes to the parameter are not reflected. Storage types other than string, double,
 * integer and element id match no case, leaving Value null and ParamDataType at its default.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using norroLio.Enums;

namespace norroLio.Models.Generic;

public class ParamItem
{
    public ParamItem(Parameter parameter)
    {
        Name = parameter.Definition.Name;

        // Shared is tested first, so a shared parameter is never classed as built-in; non-shared
        // parameters keep Guid at Guid.Empty.
        if (parameter.IsShared)
        {
            ParamType = ParamType.Shared;
            Guid = parameter.GUID;
        }
        else if (parameter.Definition is InternalDefinition dif && dif.BuiltInParameter != BuiltInParameter.INVALID)
        {
            ParamType = ParamType.Built;
        }
        else
        {
            ParamType = ParamType.Project;
        }

        Id = parameter.Id.IntegerValue;

        switch (parameter.StorageType)
        {
            case StorageType.String:
                ParamDataType = ParamDataType.String;
                Value = parameter.AsString() ?? string.Empty;
                break;
            case StorageType.Double:
                double doubleValue;
                // If the double read throws, the item is tagged as a string with "*ERROR*"; the
                // break inside the catch leaves the whole switch.
                try
                {
                    doubleValue = parameter.AsDouble();
                }
                catch
                {
                    ParamDataType = ParamDataType.String;
                    Value = "*ERROR*";
                    break;
                }

                ParamDataType = ParamDataType.Double;
                try
                {
                    var ut = parameter.GetUnitTypeId();
                    // The value is converted to display units, then rounded to five decimals and
                    // formatted in the current culture, for example 1.234567 becomes "1.23457"
                    // where the decimal separator is a dot.
                    Value = Math
                        .Round(UnitUtils.ConvertFromInternalUnits(doubleValue, ut), 5)
                        .ToString(CultureInfo.CurrentCulture);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // If no unit type is available, the raw internal value is rounded to five
                    // decimals instead.
                    Value = Math.Round(doubleValue, 5).ToString(CultureInfo.CurrentCulture);
                }

                break;
            case StorageType.Integer:
                // A Yes/No value is stored as an integer, so 1 gives "True" and any other number
                // gives "False".
                if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                {
                    ParamDataType = ParamDataType.Bool;
                    Value = (parameter.AsInteger() == 1).ToString();
                }
                else if (parameter.Id.IntegerValue == (int)BuiltInParameter.ELEM_PARTITION_PARAM)
                {
                    ParamDataType = ParamDataType.WorkSet;
                    Value = parameter.AsValueString();
                }
                else
                {
                    ParamDataType = ParamDataType.Integer;
                    Value = parameter.AsInteger().ToString();
                }

                break;
            case StorageType.ElementId:
                ParamDataType = ParamDataType.Reference;
                // Null display text for a reference is stored as an empty string.
                Value = parameter.AsValueString() ?? string.Empty;
                break;
        }
    }

    public string Name { get; }

    public string Value { get; set; }

    public long Id { get; }

    public ParamDataType ParamDataType { get; }

    public ParamType ParamType { get; }

    public Guid Guid { get; }
}
