namespace mprCopyParameterValues.Abstractions;

using ModPlusAPI.Abstractions;

/// <summary>
/// Диалоговое окно, которое можно скрыть и на которое можно вернуться
/// </summary>
public interface IHideableDialog : IClosable
{
    /// <summary>
    /// Скрыть окно
    /// </summary>
    void Hide();

    /// <summary>
    /// Показать окно
    /// </summary>
    bool? ShowDialog();
}
