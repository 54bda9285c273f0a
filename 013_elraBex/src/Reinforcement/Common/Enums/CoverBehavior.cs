namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Определение расчета защитного слоя при создании потока (лист/сетка)
    /// </summary>
    public enum CoverBehavior
    {
        /// <summary>
        /// Установить в 0
        /// </summary>
        SetToZero = 0,
        
        /// <summary>
        /// Рассчитать по диаметру арматурного стержня
        /// </summary>
        CalculateByReinforcement = 1
    }
}
