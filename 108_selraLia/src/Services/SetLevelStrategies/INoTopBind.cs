namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Стратегия умеет отключать привязку верха элемента к уровню
    /// </summary>
    public interface INoTopBind
    {
    }
}
