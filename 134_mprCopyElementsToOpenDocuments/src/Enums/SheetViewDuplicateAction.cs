namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Действия при возникновении конфликтов.
/// Используется, когда выбранный идентификатор уже существует в целевом документе.
/// </summary>
public enum SheetViewDuplicateAction
{
    /// <summary>
    /// Создать копию
    /// </summary>
    CreateCopy,

    /// <summary>
    /// Использовать существующий
    /// </summary>
    UseExisting,

    /// <summary>
    /// Заменить
    /// </summary>
    Replace,

    /// <summary>
    /// Прервать копирование
    /// </summary>
    Abort,

    /// <summary>
    /// Спросить пользователя
    /// </summary>
    Ask
}
