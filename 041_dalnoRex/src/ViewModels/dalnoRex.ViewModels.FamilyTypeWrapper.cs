/*
 * Wraps a Revit family type for a list, with a Name that notifies bindings when it changes.
 */
namespace dalnoRex.ViewModels;

using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

public class FamilyTypeWrapper : ObservableObject
{
    private string _name;

    public FamilyTypeWrapper(FamilyType familyType, FamilyType currentType = null)
    {
        // A null type marks the default entry. It holds currentType, which may also be null, and
        // gets no name.
        if (familyType == null)
        {
            FamilyType = currentType;
            IsDefault = true;
        }
        else
        {
            FamilyType = familyType;
            Name = familyType.Name;
        }
    }

    public bool IsDefault { get; }
    public FamilyType FamilyType { get; }

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
}
