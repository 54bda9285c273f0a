namespace lanvaZo.Abstractions;

using ModPlusAPI.Abstractions;

/// <summary>
/// A closable window that can also be hidden without closing.
/// </summary>
public interface IHideable : IClosable
{
    /// <summary>
    /// Скрытие окна
    /// </summary>
    void Hide();
}
