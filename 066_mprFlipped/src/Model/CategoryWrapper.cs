/*
 * Top level of a category, family, flip-state and instance tree built from mirrored family
 * instances. A check on the category is pushed down through families, flip groups and instances.
 * Each level listens to its children's IsFix changes and recomputes itself as true, false or null,
 * where null means mixed. The expand and collapse commands open or close the whole subtree, and
 * GetElementIds flattens it to Revit element ids.
 */
namespace mprFlipped.Model;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class CategoryWrapper :ObservableObject
{
    private bool _isExpanded;
    /// <summary>
    /// Starts unchecked; null means some but not all instances below are checked.
    /// </summary>
    private bool? _isFix = false;
    
    public CategoryWrapper(string name, List<FamilyWrapper> familyWrappers)
    {
        Name = name;
        FamilyWrappers = familyWrappers;
        // Subscribing lets a family's change bubble up, so the handler recomputes this category's
        // state from the instances.
        FamilyWrappers.ForEach(x => x.PropertyChanged += IsFixOnPropertyChanged);
        
        if (FamilyWrappers.All(fw => fw.IsCheckBoxVisible))
        {
            IsCheckBoxVisible = true;
        }
    }

    public string Name { get; }

    public List<FamilyWrapper> FamilyWrappers { get; }

    public string TotalInstance
    {
        get
        {
            // Sums instance counts over every flip group, e.g. groups of 3 and 2 give "[5] " with
            // a trailing space; a null instance list adds nothing.
            return string.Format("[{0}] ", FamilyWrappers.Sum(family => family.FlipWrappers.Sum(lv => lv.FlippedInstances?.Count)));
        }
    }

    public bool? IsFix
    {
        get => _isFix;
        set
        {
            if (_isFix.Equals(value)) return;
            _isFix = value;
            // Null is the mixed state set by the handler and is not pushed down. Only a definite
            // value reaches the families, and only those whose IsCheckBoxVisible is false.
            if (value != null)
            {
                foreach (var familyWrapper in FamilyWrappers.Where(cw => !cw.IsCheckBoxVisible))
                {
                    familyWrapper.IsFix = value.Value;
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

    public bool IsCheckBoxVisible { get; set; }

    public ICommand ExpandCategoryCommand =>
        new RelayCommand(
            () => SafeExecute.Execute(() => { SetCategoryExpanded(true); }));

    public ICommand CollapseCategoryCommand =>
        new RelayCommand(
            () => SafeExecute.Execute(() => { SetCategoryExpanded(false); }));

    public IEnumerable<ElementId> GetElementIds() =>
        FamilyWrappers.SelectMany(flipWrapper => flipWrapper.GetElementIds());

    private void IsFixOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(IsFix)))
        {
            // Walks every instance of the families whose IsCheckBoxVisible is false. All checked
            // gives true, none checked gives false, and anything else stays null, e.g. 2 of 5
            // checked gives null. With no such instances both tests pass and the second one wins,
            // giving false.
            bool? proxyBool = null;
            if (FamilyWrappers
                .Where(fw => !fw.IsCheckBoxVisible)
                .All(fw => fw.FlipWrappers
                    .All(lw => lw.FlippedInstances
                        .All(iw => iw.IsFix))))
            {
                proxyBool = true;
            }
            
            if (FamilyWrappers
                .Where(fw => !fw.IsCheckBoxVisible)
                .All(fw => fw.FlipWrappers
                    .All(lw => lw.FlippedInstances
                        .All(iw => !iw.IsFix))))
            {
                proxyBool = false;
            }

            IsFix = proxyBool;
        }
    }

    private void SetCategoryExpanded(bool value)
    {
        IsExpanded = value;
        foreach (var familyWrapper in FamilyWrappers)
        {
            familyWrapper.IsExpanded = value;

            foreach (var flipWrapper in familyWrapper.FlipWrappers)
            {
                flipWrapper.IsExpanded = value;
                foreach (var instanceWrapper in flipWrapper.FlippedInstances)
                {
                    instanceWrapper.IsExpanded = value;
                }
            }
        }
    }
}
