/*
 * Represents a block in the attribute filter tree with a three-state check box. Setting IsChecked
 * to true or false cascades to every attribute, and each attribute's setter calls back into
 * SetIsCheckedWithoutChildrenChange. That method updates only this block's field and its
 * notification, so the cascade does not recurse. Clone copies the attribute list and points each
 * copy's ParentBlock at the new block.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace solnoriaNumbering.Model;

public class BlockData : ObservableObject, IWindowData, ICloneable<BlockData>
{
    private bool _isVisible;
    private string _name;
    private bool? _isChecked;

    public List<AttributeData> Attributes { get; set; } = new();

    public BlockData()
    {
        Name = string.Empty;
        IsChecked = false;
        IsVisible = true;
    }

    public BlockData(string name, bool isChecked)
    {
        Name = name;
        IsChecked = isChecked;
        IsVisible = true;
    }

    public string Name
    {
        get => _name;
        set
        {
            if (value == _name) return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
            // Установим состояние дочерних элементов, если оно не null
            if (value is null) return;
            // While the loop runs, callbacks may briefly set the block to null because some
            // children still hold the old state. After the last attribute, the block settles on
            // value.
            foreach (var sa in Attributes) sa.IsChecked = value;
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

    /// <summary>
    /// Установка состояния без воздействия на дочерние элементы
    /// </summary>
    /// <param name="value"></param>
    public void SetIsCheckedWithoutChildrenChange(bool? value)
    {
        _isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
    }

    public BlockData Clone()
    {
        var clone = new BlockData();
        clone.Name = Name;
        clone._isChecked = IsChecked;
        clone.Attributes = Attributes.Select(ld =>
        {
            var t = ld.Clone();
            t.ParentBlock = clone;
            return t;
        }).ToList();
        return clone;
    }
}
