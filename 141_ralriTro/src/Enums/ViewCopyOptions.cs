namespace ralriTro.Enums;

// ReSharper disable InconsistentNaming

/// <summary>
/// Варианты копирования видов 
/// </summary>
public enum ViewCopyOptions
{
    /// <summary>
    /// Дублировать
    /// </summary>
    Duplicate,

    /// <summary>
    /// Дублировать с детализацией
    /// </summary>
    WithDetailing,

    /// <summary>
    /// Зависимый
    /// </summary>
    AsDependent
}
