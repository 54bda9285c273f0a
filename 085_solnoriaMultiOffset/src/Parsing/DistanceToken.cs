namespace solnoriaMultiOffset.Parsing;

/// <summary>
/// Описывает один токен расстояния смещения из пользовательского ввода.
/// </summary>
public readonly struct DistanceToken
{
    /// <summary>
    /// Инициализирует новый экземпляр структуры <see cref="DistanceToken"/>.
    /// </summary>
    /// <param name="absoluteValue">Абсолютное значение расстояния.</param>
    /// <param name="isNegative">Знак значения: true, если расстояние отрицательное.</param>
    /// <param name="isAbsolute">Признак того, абсолютное ли расстояние.</param>
    public DistanceToken(double absoluteValue, bool isNegative, bool isAbsolute)
    {
        AbsoluteValue = absoluteValue;
        IsNegative = isNegative;
        IsAbsolute = isAbsolute;
    }

    /// <summary>
    /// Абсолютное значение расстояния.
    /// </summary>
    public double AbsoluteValue { get; }

    /// <summary>
    /// Знак значения: true, если расстояние отрицательное.
    /// </summary>
    public bool IsNegative { get; }

    /// <summary>
    /// Признак того, абсолютное ли расстояние.
    /// </summary>
    public bool IsAbsolute { get; }
}
