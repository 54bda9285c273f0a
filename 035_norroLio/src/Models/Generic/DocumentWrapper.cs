/*
 * Wraps a Revit document for a selectable list, capturing its title, hash code and linked flag
 * when constructed. IsSelected raises change notification only on an actual change.
 * SaveOriginalState snapshots the selection, and RestoreOriginalState later reverts to that
 * snapshot.
 */
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace norroLio.Models.Generic;

public class DocumentWrapper : ObservableObject
{
    private bool _isSelected;
    private bool _originalIsSelected;

    public DocumentWrapper(Document doc)
    {
        Title = doc.Title;
        HashCode = doc.GetHashCode();
        Document = doc;
        IsLinked = doc.IsLinked;
    }

    public string Title { get; }

    public Document Document { get; }

    public int HashCode { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public bool IsLinked { get; }

    public void SaveOriginalState() => _originalIsSelected = _isSelected;

    /// <summary>
    /// This goes through the IsSelected setter, so bound views are notified whenever the restored
    /// value differs.
    /// </summary>
    public void RestoreOriginalState() => IsSelected = _originalIsSelected;
}
