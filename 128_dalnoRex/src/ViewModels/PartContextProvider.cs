using System.Windows.Controls;
using dalnoRex.Enums;

namespace dalnoRex.ViewModels;

/// <summary>
/// Поставщик контекста для части окна
/// </summary>
public class PartContextProvider
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="PartContextProvider"/>
    /// </summary>
    /// <param name="partContextType">Тип контекста</param>
    /// <param name="displayName">Отображаемое наименование</param>
    /// <param name="description">Описание</param>
    public PartContextProvider(PartContextType partContextType, string displayName, string description)
    {
        PartContextType = partContextType;
        DisplayName = displayName;
        Description = description;
    }

    /// <summary>
    /// Тип конекста
    /// </summary>
    public PartContextType PartContextType { get; }

    /// <summary>
    /// Отображаемое наименование
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Описание
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Содержимое элемента управления
    /// </summary>
    public ContentControl? ContentControl { get; set; }
}
