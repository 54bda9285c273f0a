using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Открытый документ: источник элементов (с трансформацией экземпляра связи, если это связанный документ) или
/// документ, в который копируются элементы
/// </summary>
public class RevitDocument : ObservableObject
{
    private bool _selected;

    /// <summary>
    /// Initializes a new instance of the <see cref="RevitDocument"/> class.
    /// </summary>
    /// <param name="document">Документ</param>
    /// <param name="linkTransform">Трансформация экземпляра связи (для документа, не являющегося связью, -
    /// единичная)</param>
    public RevitDocument(Document document, Transform linkTransform)
    {
        Document = document;
        LinkTransform = linkTransform ?? Transform.Identity;
        Title = document.Title;
    }

    /// <summary>
    /// Документ
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Трансформация экземпляра связи, через которую элементы связанного документа стоят в основном документе
    /// </summary>
    public Transform LinkTransform { get; }

    /// <summary>
    /// Имя документа
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Документ отмечен в списке документов, в которые копируются элементы
    /// </summary>
    public bool Selected
    {
        get => _selected;
        set
        {
            if (_selected == value)
                return;
            _selected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Документ открыт
    /// </summary>
    public bool IsValid => Document.IsValidObject;
}
