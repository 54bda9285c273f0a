/*
 * Leaf of the tree: one mirrored family instance with its element id, name, check state and group
 * membership, all read once in the constructor.
 */
namespace mprFlipped.Model;

using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class InstanceWrapper : ObservableObject
{
    private bool _isFix;
    private bool _isExpanded;
    private bool _isInGroup;

    public InstanceWrapper(FamilyInstance familyInstance)
    {
        Id = familyInstance.Id;
        Initialization(familyInstance);
    }

    public string Name { get; set; }

    public ElementId Id { get; }

    public bool IsFix
    {
        get => _isFix;
        set
        {
            // Raises IsFix changed only on a real change, which the parent FlipWrapper listens for
            // to recompute its own state.
            if (_isFix.Equals(value)) return;
            _isFix = value;
            OnPropertyChanged(nameof(IsFix));
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value) return;
            _isExpanded = value;
            OnPropertyChanged(nameof(IsExpanded));
        }
    }
    
    public bool IsInGroup
    {
        get => _isInGroup;
        set
        {
            if (_isInGroup == value) return;
            _isInGroup = value;
            OnPropertyChanged(nameof(IsInGroup));
        }
    }

    public string WarningMessage { get; private set; }

    public bool IsCheckBoxVisible { get; set; }

    private void Initialization(FamilyInstance familyInstance)
    {
        var groupId = familyInstance.GroupId;
        Name = familyInstance.Name;
        IsInGroup = groupId != ElementId.InvalidElementId;
        var messageWarning = Language.GetItem("msg3");
        // The warning is filled with the group's name from the active document. If the group
        // element isn't found, the null name formats as empty text. Outside a group the message is
        // empty.
        WarningMessage = IsInGroup
            ? string.Format(messageWarning, ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(groupId)?.Name)
            : string.Empty;
    }
}
