using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Models.Interfaces;

/// <summary>
/// Базовый интерфейс для всех элементов Revit, участвующих в копировании
/// </summary>
public interface IRevitElement
{
    /// <summary>
    /// Идентификатор элемента
    /// </summary>
    ElementId Id { get; }
    
    /// <summary>
    /// Идентификатор рабочего набора
    /// </summary>
    WorksetId WorksetId { get; }
    
    /// <summary>
    /// Имя категории элемента
    /// </summary>
    string CategoryName { get; }

    /// <summary>
    /// Имя семейства элемента
    /// </summary>
    string FamilyName { get; }
}
