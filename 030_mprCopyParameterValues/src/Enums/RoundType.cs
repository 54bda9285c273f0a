namespace mprCopyParameterValues.Enums;

/// <summary>
/// Rounding step used on results; the "5" variants round from a half step.
/// </summary>
public enum RoundType
{
    /// <summary>до целого</summary>
    Integer,
    /// <summary>до десятков</summary>
    Dozens,
    /// <summary>до десятков из 5</summary>
    Dozens5,
    /// <summary>до сотен</summary>
    Hundreds,
    /// <summary>до сотен из 5</summary>
    Hundreds5,
    /// <summary>до тысяч</summary>
    Thousands,
    /// <summary>до тысяч из 5</summary>
    Thousands5
}
