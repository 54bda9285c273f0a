/*
 * Finds the document's drafting view family type by filtering the element types with a collector.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace fenlaLor.Utils;

/// <summary>Методы для получения типовых элементов</summary>
public class ElementCollectors
{
    /// <summary>Тип вида 'Черчение'</summary>
    /// <param name="doc">Документ</param>
    public static ViewFamilyType GetDraftingViewFamilyType(Document doc)
    {
        // First throws InvalidOperationException when the document holds no ViewFamilyType of the
        // Drafting family.
        return new FilteredElementCollector(doc)
            .WhereElementIsElementType()
            .OfClass(typeof(ViewFamilyType))
            .OfType<ViewFamilyType>()
            .First(v => v.ViewFamily == ViewFamily.Drafting);
    }
}
