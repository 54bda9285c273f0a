/*
 * Holds one block attribute in a checkable filter list. Each change to its check state is pushed
 * up to ParentBlock, which takes a three-state value from all its attributes without pushing back
 * down to them.
 */
using System.Linq;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace solnoriaNumbering.Model;

public class AttributeData : ObservableObject, IWindowData, ICloneable<AttributeData>
{
    private bool _isVisible;
    private bool? _isChecked;

    public AttributeData()
    {
        Name = string.Empty;
        // ParentBlock is still null here, so the setter's parent update returns early.
        IsChecked = false;
        IsVisible = true;
    }

    public AttributeData(string name, bool isChecked)
    {
        Name = name;
        IsChecked = isChecked;
        IsVisible = true;
    }

    public string Name { get; set; }
    public BlockData ParentBlock { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
            // Установим IsChecked для родительского блока, если он не null
            SetParentBlockIsChecked();
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    private void SetParentBlockIsChecked()
    {
        if (ParentBlock is null) return;
        var pbSiblings = ParentBlock.Attributes;
        var trueCount = pbSiblings.Count(x => x.IsChecked == true);
        var falseCount = pbSiblings.Count(x => x.IsChecked == false);
        // Mixed true and false gives null. For example, states {true, false, true} count 2 and 1,
        // so the parent becomes null. Null siblings are not counted, so an all-null or empty list
        // yields false.
        if (falseCount > 0 && trueCount > 0)
            ParentBlock.SetIsCheckedWithoutChildrenChange(null);
        else if (trueCount > 0)
            ParentBlock.SetIsCheckedWithoutChildrenChange(true);
        else
            ParentBlock.SetIsCheckedWithoutChildrenChange(false);
    }

    public AttributeData Clone()
    {
        var clone = new AttributeData();
        clone.Name = Name;
        // Writes the field directly so no parent update runs. The copy has no ParentBlock until
        // BlockData.Clone sets it, and IsVisible is left at the constructor's true.
        clone._isChecked = IsChecked;
        return clone;
    }
}
