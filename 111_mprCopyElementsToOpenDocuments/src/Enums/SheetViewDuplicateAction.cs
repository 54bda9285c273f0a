namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Types of action for duplication of sheets, views and other view-specific elements <br/>
/// </summary>
public enum SheetViewDuplicateAction
{
    /// <summary>
    /// Создавать копию
    /// </summary>
    CreateCopy,

    /// <summary>
    /// Использовать существующий на листе/виде (если такой уже имеется на листе/виде)
    /// </summary>
    UseExisting,

    /// <summary>
    /// Заменять существующие на листах/видах (включая размещения на листах)
    /// </summary>
    Replace,

    /// <summary>
    /// Прерывание
    /// </summary>
    Abort,

    /// <summary>
    /// Спрашивать
    /// </summary>
    Ask,
}
