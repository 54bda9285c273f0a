namespace solnoriaMultiOffset.Parsing;

using System.Collections.Generic;
using Data;

/// <summary>
/// Накапливает расстояния смещения в процессе разбора, обеспечивая формирование списков
/// за один проход по ввод.
/// </summary>
internal sealed class OffsetDistancesBuilder
{
    /// <summary>
    /// Cumulative results and absolute values are kept per side so each side's sums stay
    /// independent.
    /// </summary>
    private readonly List<double> _positive = new();
    private readonly List<double> _negative = new();
    private readonly List<double> _absolutePositive = new();
    private readonly List<double> _absoluteNegative = new();
    private double _cumulativePositive;
    private double _cumulativeNegative;

    /// <summary>
    /// Добавляет токен абсолютного расстояния смещения: значение, которое будет сохранено
    /// как есть, относительно исходной геометрии, а не как инкрементное в процессе разбора.
    /// </summary>
    /// <param name="token">Токен, описывающий абсолютное расстояние смещения.</param>
    internal void AddAbsolute(DistanceToken token)
    {
        if (token.IsNegative)
        {
            // Stored with its sign restored, as the offset call expects a signed distance.
            _absoluteNegative.Add(-token.AbsoluteValue);
        }
        else
        {
            _absolutePositive.Add(token.AbsoluteValue);
        }
    }

    /// <summary>
    /// Добавляет токен накопительного расстояния смещения: значение наращивается
    /// относительно предыдущей сохранённой суммы в той же группе и знаке.
    /// </summary>
    /// <param name="token">Токен, описывающий накопительное расстояние смещения.</param>
    internal void AddCumulative(DistanceToken token)
    {
        if (token.IsNegative)
        {
            // Each side adds up on its own: "100 50 -20 -10" gives 100, 150, -20, -30.
            _cumulativeNegative += token.AbsoluteValue;
            _negative.Add(-_cumulativeNegative);
        }
        else
        {
            _cumulativePositive += token.AbsoluteValue;
            _positive.Add(_cumulativePositive);
        }
    }

    /// <summary>
    /// Собирает результат разбора в иммутабельный экземпляр <see cref="OffsetDistances"/>.
    /// </summary>
    internal OffsetDistances Build() =>
        new(_positive, _negative, _absolutePositive, _absoluteNegative);
}
