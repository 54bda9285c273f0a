/*
 * Models one attribute tag in the block-attribute filter, with a name, a three-state checked flag
 * and a visibility flag, and raises change notifications for binding. Each time the checked flag
 * is set, it recomputes the state of its ParentBlock from all sibling attributes, so ParentBlock
 * must be linked before that recalculation can happen. The parent is updated through
 * BlockData.SetIsCheckedWithoutChildrenChange, which stores the value without pushing it back down
 * to the attributes.
 */
using System;
using System.Linq;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mpNumbering.Model
{
    public class AttributeData : ObservableObject, IWindowData, ICloneable<AttributeData>
    {
        private bool _isVisible;
        /// <summary>
        /// Nullable so a row can show a third state; the parent recalculation counts only true and
        /// false values.
        /// </summary>
        private bool? _isChecked;

        /// <summary>
        /// In both constructors ParentBlock is still null when IsChecked is set, so the parent
        /// recalculation returns early.
        /// </summary>
        public AttributeData()
        {
            Name = string.Empty;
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
                OnPropertyChanged(nameof(IsChecked));
                // Runs on every assignment, including one that repeats the current value.
                SetParentBlockIsChecked();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Attributes whose flag is null are in neither count. Example: true, false and null give 1
        /// checked and 1 unchecked, so the parent becomes null. True and null give only 1 checked,
        /// so the parent becomes true. An empty list or all-null flags give both counts 0, which
        /// falls to the default branch and sets false.
        /// </summary>
        private void SetParentBlockIsChecked()
        {
            if (ParentBlock == null)
                return;
            var attributes = ParentBlock.Attributes;

            var checkedCount = attributes.Count(x => x.IsChecked == true);
            var uncheckedCount = attributes.Count(x => x.IsChecked == false);

            switch (checkedCount > 0 && uncheckedCount > 0)
            {
                case true:
                    ParentBlock.SetIsCheckedWithoutChildrenChange(null);
                    break;
                // Все выбраны
                case false when checkedCount > 0:
                    ParentBlock.SetIsCheckedWithoutChildrenChange(true);
                    return;
                // Все сняты
                default:
                    ParentBlock.SetIsCheckedWithoutChildrenChange(false);
                    break;
            }
        }

        public AttributeData Clone()
        {
            var clone = new AttributeData();
            clone.Name = Name;
            // Writes the field rather than the property, so the clone starts with no ParentBlock
            // and triggers no parent recalculation; IsVisible keeps the constructor's true.
            clone._isChecked = IsChecked;
            return clone;
        }
    }
}
