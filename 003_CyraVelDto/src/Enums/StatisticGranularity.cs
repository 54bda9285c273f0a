namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Шаг оси времени графика
    /// </summary>
    public enum StatisticGranularity
    {
        Day,

        Month,

        Year
    }
}
