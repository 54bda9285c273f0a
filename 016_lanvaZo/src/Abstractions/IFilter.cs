namespace lanvaZo.Abstractions;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;

/// <summary>
/// Selection filter that adds an element check callable outside the pick dialog.
/// </summary>
public interface IFilter : ISelectionFilter
{
    /// <summary>
    /// Проверка возможности выбора элемента
    /// </summary>
    /// <param name="elem">Элемент</param>
    bool IsAllowableElement(Element elem);
}
