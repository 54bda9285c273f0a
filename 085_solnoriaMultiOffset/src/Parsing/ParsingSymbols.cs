namespace solnoriaMultiOffset.Parsing;

/// <summary>
/// Определяет специальные символы, распознаваемые при разборе ввода расстояний смещения.
/// </summary>
internal static class ParsingSymbols
{
    /// <summary>
    /// Префикс, обозначающий абсолютное смещение (значение записывается как есть, а не
    /// как инкрементная сумма относительно предыдущего накопительного значения).
    /// </summary>
    public const char AbsolutePrefix = '=';

    /// <summary>
    /// Символы-разделители токенов расстояний смещения.
    /// </summary>
    public static readonly char[] TokenSeparators = new[] { ' ', '\t', ';' };
}
