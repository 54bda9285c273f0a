namespace mprApartmentViews.Services;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprApartmentViews.Factories;
using mprApartmentViews.Models;
using RenbeRia.Models;

/// <summary>
/// Data of the documents the window has shown, by document hash: the parameters of rooms and the floor plan view
/// templates (read once a document) and the apartments found (kept while another document is active)
/// </summary>
public class DataCache
{
    private readonly Dictionary<int, List<CategoryParameterNamesItem>> _roomParameterNames = new();
    private readonly Dictionary<int, List<ViewTemplateItem>> _viewTemplates = new();
    private readonly Dictionary<int, ApartmentsCacheEntry> _apartments = new();

    /// <summary>
    /// Parameter names of the document's rooms
    /// </summary>
    /// <param name="doc">Document</param>
    public IEnumerable<CategoryParameterNamesItem> GetRoomCategoryParameterNames(Document doc)
    {
        var hash = doc.GetHashCode();
        if (!_roomParameterNames.TryGetValue(hash, out var items))
        {
            items = RevitDataFactory.GetRoomCategoryParameterNamesItems(doc).ToList();
            _roomParameterNames[hash] = items;
        }

        return items;
    }

    /// <summary>
    /// Floor plan view templates of the document by name
    /// </summary>
    /// <param name="doc">Document</param>
    public IEnumerable<ViewTemplateItem> GetViewTemplateItems(Document doc)
    {
        var hash = doc.GetHashCode();
        if (!_viewTemplates.TryGetValue(hash, out var items))
        {
            items = RevitDataFactory.GeViewFloorPlaneTemplates(doc)
                .Select(v => new ViewTemplateItem { Id = v.Id, Name = v.Name, IsValid = true })
                .OrderBy(i => i.Name)
                .ToList();
            _viewTemplates[hash] = items;
        }

        return items;
    }

    /// <summary>
    /// Keep the apartments found in a document
    /// </summary>
    /// <param name="docHash">Document hash</param>
    /// <param name="entry">Apartments</param>
    public void SaveApartments(int docHash, ApartmentsCacheEntry entry) => _apartments[docHash] = entry;

    /// <summary>
    /// The apartments kept for a document
    /// </summary>
    /// <param name="docHash">Document hash</param>
    /// <param name="entry">Apartments</param>
    public bool TryGetApartments(int docHash, out ApartmentsCacheEntry entry) => _apartments.TryGetValue(docHash, out entry);

    /// <summary>
    /// Forget all data of a document (it is closing)
    /// </summary>
    /// <param name="docHash">Document hash</param>
    public void RemoveDocumentData(int docHash)
    {
        _roomParameterNames.Remove(docHash);
        _viewTemplates.Remove(docHash);
        _apartments.Remove(docHash);
    }

    /// <summary>
    /// Forget the apartments of all documents
    /// </summary>
    public void ClearApartments() => _apartments.Clear();
}

/// <summary>
/// Apartments found in a document and whether their views were made after the search
/// </summary>
/// <param name="Apartments">Apartments</param>
/// <param name="AreViewsUpToDate">Views made for them</param>
public record ApartmentsCacheEntry(List<Apartment> Apartments, bool AreViewsUpToDate);
