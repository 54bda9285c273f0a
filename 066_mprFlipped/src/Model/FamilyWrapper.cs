/*
 * Middle level of the tree: it groups the flip-state wrappers of one family and keeps a tri-state
 * check that mirrors theirs. Setting a definite IsFix pushes it to every flip group, and each flip
 * group's IsFix change triggers a recount here.
 */
namespace mprFlipped.Model;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

public class FamilyWrapper : ObservableObject
{
    private bool _isExpanded;
    private bool _isCheckBoxVisible;
    private bool? _isFix = false;
    
    public FamilyWrapper(string name, List<FlipWrapper> flipWrappers)
    {
        Name = name;
        FlipWrappers = flipWrappers;
        // Marked only when every flip group is marked; an empty list counts as all.
        if (FlipWrappers.All(x => x.IsCheckBoxVisible))
        {
            IsCheckBoxVisible = true;
        }

        FlipWrappers.ForEach(x => x.PropertyChanged += IsFixOnPropertyChanged);
    }

    public string Name { get; private set; }

    public List<FlipWrapper> FlipWrappers { get; }

    public bool IsCheckBoxVisible
    {
        get => _isCheckBoxVisible;
        set
        {
            // Unlike the other properties, this one raises no change notification.
            if (_isCheckBoxVisible.Equals(value)) return;
            _isCheckBoxVisible = value;
        }
    }

    public bool? IsFix
    {
        get => _isFix;
        set
        {
            if (_isFix.Equals(value)) return;
            _isFix = value;
            // While this loop runs, each child change re-enters the handler and can set IsFix to
            // null for a moment; the last child's change brings it back to the uniform value.
            if (value != null)
            {
                foreach (var flipWrapper in FlipWrappers)
                {
                    flipWrapper.IsFix = value.Value;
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

    public IEnumerable<ElementId> GetElementIds() =>
        FlipWrappers.SelectMany(flipWrapper => flipWrapper.GetElementIds());
    
    private void IsFixOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(IsFix)))
        {
            // Counts only flip groups whose IsCheckBoxVisible is false: all their instances
            // checked gives true, none gives false, and a mix gives null.
            bool? proxyBool = null;
            if (FlipWrappers
                .Where(fw=>!fw.IsCheckBoxVisible)
                .All(fw => fw.FlippedInstances
                    .All(iw => iw.IsFix)))
            {
                proxyBool = true;
            }

            if (FlipWrappers
                .Where(fw=>!fw.IsCheckBoxVisible)
                .All(fw => fw.FlippedInstances
                    .All(iw => !iw.IsFix)))
            {
                proxyBool = false;
            }

            IsFix = proxyBool;
        }
    }
}
