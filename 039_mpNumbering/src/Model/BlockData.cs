/*
 * Models a block in the block-attribute filter, owning its list of AttributeData and a three-state
 * checked flag. Setting IsChecked to true or false pushes that value down to every attribute.
 * Attributes report their combined state back through SetIsCheckedWithoutChildrenChange, which
 * only stores and notifies, so the two directions do not call each other endlessly. Clone returns
 * a deep copy whose attributes point at the new block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mpNumbering.Model
{
    public class BlockData : ObservableObject, IWindowData, ICloneable<BlockData>
    {
	    private bool _isVisible;
	    private string _name;
	    private bool? _isChecked;
	    
        /// <summary>
        /// This initializer runs before any constructor body, so the IsChecked assignment in the
        /// constructors loops over an empty list.
        /// </summary>
        public List<AttributeData> Attributes { get; set; } = new List<AttributeData>();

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

        /// <summary>
        /// Assigning the current name is ignored, so no notification is raised.
        /// </summary>
        public string Name { get => _name; set { if (value == _name) return; _name = value; OnPropertyChanged(nameof(Name)); } }

        /// <summary>
        /// Используется для поиска блоков. Предусматривает выбор всех атрибутов блока, если выбрали
        /// сам блок.
        /// </summary>
        public bool? IsChecked { get => _isChecked;
	        set
	        {
		        _isChecked = value;
		        OnPropertyChanged(nameof(IsChecked));

		        // Null is the mixed state derived from the attributes, so it is not pushed down
		        // and the attribute values stay as they are.
		        if (value == null)
			        return;

		        // Each assignment makes that attribute recompute this block's state. Example: with
		        // two unchecked attributes linked to this block, setting true first yields 1
		        // checked and 1 unchecked, so the block briefly becomes null. The second
		        // assignment yields 2 checked, so the block ends true.
		        foreach (var data in Attributes)
		        {
			        data.IsChecked = value.Value;
		        }
	        }
        }

        public bool IsVisible { get => _isVisible; set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); } }

        /// <summary>
        /// Used by attributes to report their aggregate state; it skips the cascade to the
        /// attributes and notifies even when the value is unchanged.
        /// </summary>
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
	        // Each attribute is cloned and relinked to the new block, so toggling the copy's
	        // attributes updates the copy and not the original.
	        clone.Attributes = Attributes.Select(ld =>
	        {
		        var attr = ld.Clone();
		        attr.ParentBlock = clone;
		        return attr;
	        }).ToList();
			return clone;
        }
    }
}
