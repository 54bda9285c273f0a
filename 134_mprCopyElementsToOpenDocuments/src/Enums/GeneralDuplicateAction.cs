namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Общая стратегия обработки дубликатов
/// </summary>
public enum GeneralDuplicateAction
{
    /// <summary>
    /// Использовать типы из целевого документа
    /// </summary>
    UseDestinationTypes = 0,
    
    /// <summary>
    /// Прервать копирование (используется обработчик CustomCopyHandlerAbort)
    /// </summary>
    Abort = 1,
    
    /// <summary>
    /// Поведение по умолчанию (в зависимости от настроек модуля)
    /// </summary>
    DefaultBehavior = 2
}
