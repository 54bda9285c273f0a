/*
 * Groups the instances of one family that share a flip state and holds the tri-state check over
 * them. The constructor checks one representative instance. When that instance is flipped in a
 * direction Revit won't let it flip back, the group and its instances are marked and a localized
 * error message is stored. IsFix changes flow down to the instances, and instance changes flow
 * back up through the handler.
 */
namespace mprFlipped.Model;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class FlipWrapper : ObservableObject
{
    private bool _isExpanded;
    private bool _isCheckBoxVisible;
    private bool? _isFix = false;

    public FlipWrapper(string name, FamilyInstance instance, List<InstanceWrapper> flippedInstances)
    {
        Name = name;
        FlippedInstances = flippedInstances;
        // Must follow the FlippedInstances assignment, because the IsCheckBoxVisible setter that
        // Validate may call iterates that list.
        Validate(instance);
        flippedInstances.ForEach(x => x.PropertyChanged += IsFixOnPropertyChanged);
    }

    public string Name { get; }

    public string ErrorMessage { get; private set; } = string.Empty;

    public List<InstanceWrapper> FlippedInstances { get; }

    public bool? IsFix
    {
        get => _isFix;
        set
        {
            if (_isFix == value) return;
            _isFix = value;
            if (value != null)
            {
                foreach (var flippedInstance in FlippedInstances)
                {
                    flippedInstance.IsFix = value.Value;
                }
            }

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

    public bool IsCheckBoxVisible
    {
        get => _isCheckBoxVisible;
        set
        {
            if (_isCheckBoxVisible.Equals(value)) return;
            _isCheckBoxVisible = value;
            // Copies the flag to every instance so they match the group.
            FlippedInstances.ForEach(iw => iw.IsCheckBoxVisible = _isCheckBoxVisible);
        }
    }

    public IEnumerable<ElementId> GetElementIds() =>
        FlippedInstances.Select(flippedInstance => flippedInstance.Id);

    private void IsFixOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(IsFix)))
        {
            bool? proxyBool = null;
            // No filtering at this level: e.g. 1 of 3 checked gives null; an empty list passes
            // both tests and ends as false.
            if (FlippedInstances.All(x => x.IsFix))
            {
                proxyBool = true;
            }

            if (FlippedInstances.All(x => !x.IsFix))
            {
                proxyBool = false;
            }

            IsFix = proxyBool;
        }
    }

    private void Validate(FamilyInstance instance)
    {
        // Facing is checked first, so an instance that fails both checks keeps only the msg1 text.
        if (instance.FacingFlipped && !instance.CanFlipFacing)
        {
            IsCheckBoxVisible = true;
            ErrorMessage = Language.GetItem("msg1");
        }
        else if (instance.HandFlipped && !instance.CanFlipHand)
        {
            IsCheckBoxVisible = true;
            ErrorMessage = Language.GetItem("msg2");
        }
    }
}
