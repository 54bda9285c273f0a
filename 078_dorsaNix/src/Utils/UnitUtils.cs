/*
 * Converts areas between Revit internal square feet and square meters, and rounds values to a step
 * chosen by RoundType. GetRoundedArea rounds through the document's area formatting, while
 * GetRounded rounds arithmetically.
 */
namespace dorsaNix.Utils;

using System;
using Autodesk.Revit.DB;
using Enums;
using RenbeRia;
using ModPlusAPI;
using static ModPlusAPI.IO.String;

/// <summary>
/// Утилита работы с внутренними еднинцами Revit
/// </summary>
public static class UnitUtils
{
    public static double ToM2(this double ft2)
    {
        // Revit's internal area unit is square feet, so 10.7639 ft² gives about 1 m².
        return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(ft2, UnitTypeId.SquareMeters);
    }

    public static double ToFt2(this double m2)
    {
        return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(m2, UnitTypeId.SquareMeters);
    }

    public static double GetRoundedArea(this double valueFt, RoundType roundType)
    {
        var units = ModPlus.UiApplication.ActiveUIDocument.Document.GetUnits();
        var option = units.GetFormatOptions(SpecTypeId.Area);
        // The step from GetRoundStep becomes the area format accuracy. The value is then formatted
        // to text with these units and parsed back into a number.
        option.Accuracy = GetRoundStep(roundType);
        units.SetFormatOptions(SpecTypeId.Area, option);
        var valueString = UnitFormatUtils.Format(units, SpecTypeId.Area, valueFt, true);
        valueString.TryGetNumericValue(out double result);
        return result;
    }

    public static double GetRounded(this double value, RoundType roundType)
    {
        // Pre-rounding to 6 decimals removes floating noise. For example, 1.249999999 with step
        // 0.5 becomes 1.25, then 2.5, then 3 away from zero, giving 1.5 instead of 1.0.
        var v = System.Math.Round(value, 6);
        return RoundToStep(v, GetRoundStep(roundType));
    }

    /// <summary>
    /// Округление Math.Round() c нужным шагом округления
    /// </summary>
    /// <param name="number">Округляемое число</param>
    /// <param name="step">Шаг округления</param>
    /// <param name="mode">Метод округления (ToEven/AwayFromZero)</param>
    private static double RoundToStep(double number, double step, MidpointRounding mode = MidpointRounding.AwayFromZero)
    {
        // Scaling by the step's inverse turns step rounding into integer rounding. For example,
        // step 0.05 gives factor 20, so 3.26 becomes 65.2, rounds to 65, and ends as 3.25.
        var factor = 1 / step;
        return System.Math.Round(number * factor, mode) / factor;
    }

    /// <summary>
    /// Свойство возвращает числовое значение шага округления в зависимости от типа округления
    /// </summary>
    private static double GetRoundStep(RoundType roundType)
    {
        // Any RoundType value not listed here throws.
        return roundType switch
        {
            RoundType.Integer => 1,
            RoundType.Dozens => 0.1,
            RoundType.Dozens5 => 0.5,
            RoundType.Hundreds => 0.01,
            RoundType.Hundreds5 => 0.05,
            RoundType.Thousands => 0.001,
            RoundType.Thousands5 => 0.005,
            RoundType.TenThousands => 0.0001,
            RoundType.TenThousands5 => 0.0005,
            RoundType.HundredThousands => 0.00001,
            RoundType.HundredThousands5 => 0.00005,
            _ => throw new ArgumentOutOfRangeException(nameof(roundType), roundType, null)
        };
    }
}
