namespace calsaNex.Enums;

/// <summary>
/// Изменение имеющегося номера
/// </summary>
public enum DecreaseOrIncrease
{
    /// <summary>
    /// Увеличить
    /// </summary>
    Increase,

    /// <summary>
    /// Уменьшить
    /// </summary>
    Decrease
}
