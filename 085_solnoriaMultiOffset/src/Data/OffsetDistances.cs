namespace solnoriaMultiOffset.Data;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Содержит расстояния смещения, полученные из вводной строки. Строка может содержать следующее:
/// <para> знак "-" - обозначает смещение в противоположном направлении; </para>
/// <para> префикс "=" - обозначает абсолютное значение смещения, которое не накапливается; </para>
/// <para> значения без префикса "=" накапливаются отдельно для каждого знака; </para>
/// <para> разделители значений - пробел, табуляция и ";". </para>
/// <para> Пример: "=-200;=200;100;50;25;-20;-10;-5" => 100;150;175;-20;-30;-35;200;-200 </para>
/// </summary>
public sealed class OffsetDistances
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="OffsetDistances"/>.
    /// </summary>
    public OffsetDistances()
        : this(
            new HashSet<double>(),
            new HashSet<double>(),
            new HashSet<double>(),
            new HashSet<double>())
    {

    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="OffsetDistances"/>.
    /// </summary>
    /// <param name="positive">Положительные накопительные смещения.</param>
    /// <param name="negative">Отрицательные накопительные смещения.</param>
    /// <param name="absolutePositive">Положительные абсолютные смещения.</param>
    /// <param name="absoluteNegative">Отрицательные абсолютные смещения.</param>
    public OffsetDistances(
        IEnumerable<double> positive,
        IEnumerable<double> negative,
        IEnumerable<double> absolutePositive,
        IEnumerable<double> absoluteNegative)
    {
        // Sets drop repeats inside each group; null input becomes an empty group.
        Positive = new HashSet<double>(positive ?? Array.Empty<double>());
        Negative = new HashSet<double>(negative ?? Array.Empty<double>());
        AbsolutePositive = new HashSet<double>(absolutePositive ?? Array.Empty<double>());
        AbsoluteNegative = new HashSet<double>(absoluteNegative ?? Array.Empty<double>());
        // Union also drops repeats across groups, e.g. "100 =100" yields one 100. Order is
        // cumulative positive, cumulative negative, then absolute positive and negative.
        Distances = Positive
            .Union(Negative)
            .Union(AbsolutePositive)
            .Union(AbsoluteNegative)
            .ToList();
    }

    /// <summary>
    /// Рассчитанный список расстояний смещения.
    /// </summary>
    public IReadOnlyCollection<double> Distances { get; }

    /// <summary>
    /// Положительные накопительные смещения.
    /// </summary>
    public IReadOnlyCollection<double> Positive { get; }

    /// <summary>
    /// Отрицательные накопительные смещения.
    /// </summary>
    public IReadOnlyCollection<double> Negative { get; }

    /// <summary>
    /// Положительные абсолютные смещения.
    /// </summary>
    public IReadOnlyCollection<double> AbsolutePositive { get; }

    /// <summary>
    /// Отрицательные абсолютные смещения.
    /// </summary>
    public IReadOnlyCollection<double> AbsoluteNegative { get; }
}
