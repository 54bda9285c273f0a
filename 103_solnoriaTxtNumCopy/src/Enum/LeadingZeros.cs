namespace solnoriaTxtNumCopy.Enum
{
    /// <summary>
    /// Количество ведущих нулей (минимальная длина числа)
    /// </summary>
    public enum LeadingZeros
    {
        /// <summary>
        /// Двузначные числа
        /// </summary>
        Tens,
        /// <summary>
        /// Трехзначные числа
        /// </summary>
        Hundreds,
        /// <summary>
        /// Четырехзначные числа
        /// </summary>
        Thousands,
        /// <summary>
        /// Пятизначные числа
        /// </summary>
        TensOfThousands,
        /// <summary>
        /// Шестизначные числа
        /// </summary>
        HundredsOfThousands
    }
}
