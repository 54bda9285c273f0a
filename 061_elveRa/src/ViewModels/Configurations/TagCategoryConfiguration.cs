using System.Collections.Generic;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;

namespace elveRa.ViewModels.Configurations
{
    /// <inheritdoc />
    /// <summary>
    /// View-model for configuration of tags of a category: the kind of tag and where it stands
    /// </summary>
    public class TagCategoryConfiguration : CategoryConfiguration
    {
        private TagType _tagType = TagType.Free;
        private AttachedTagBaseFrom _attachedTagBaseFrom = AttachedTagBaseFrom.ByLeft;
        private AttachedTagBaseFrom _freeTagTypeOrientation = AttachedTagBaseFrom.ByLeft;
        private HorizontalPosition _horizontalPosition;
        private int _horizontalOffset = 8;
        private VerticalPosition _verticalPosition;
        private int _verticalOffset = 8;

        public TagCategoryConfiguration(RevitBuiltInCategory revitBuiltInCategory, List<RevitElementType> elementTypes)
            : base(revitBuiltInCategory, elementTypes)
        {
        }

        /// <summary>Tag with a leader attached to the element, free or without leader</summary>
        public TagType TagType
        {
            get => _tagType;
            set
            {
                _tagType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The side of the element an attached tag is aligned to</summary>
        public AttachedTagBaseFrom AttachedTagBaseFrom
        {
            get => _attachedTagBaseFrom;
            set
            {
                _attachedTagBaseFrom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The side of the element a free tag is aligned to</summary>
        public AttachedTagBaseFrom FreeTagTypeOrientation
        {
            get => _freeTagTypeOrientation;
            set
            {
                _freeTagTypeOrientation = value;
                OnPropertyChanged();
            }
        }

        public HorizontalPosition HorizontalPosition
        {
            get => _horizontalPosition;
            set
            {
                _horizontalPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Horizontal offset of the tag (mm on paper)</summary>
        public int HorizontalOffset
        {
            get => _horizontalOffset;
            set
            {
                _horizontalOffset = value;
                OnPropertyChanged();
            }
        }

        public VerticalPosition VerticalPosition
        {
            get => _verticalPosition;
            set
            {
                _verticalPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Vertical offset of the tag (mm on paper)</summary>
        public int VerticalOffset
        {
            get => _verticalOffset;
            set
            {
                _verticalOffset = value;
                OnPropertyChanged();
            }
        }

        public override void SetState(CategoryConfigurationState state)
        {
            base.SetState(state);
            if (state is TagCategoryConfigurationState tagState)
            {
                TagType = tagState.TagType;
                AttachedTagBaseFrom = tagState.AttachedTagBaseFrom;
                FreeTagTypeOrientation = tagState.FreeTagTypeOrientation;
                HorizontalPosition = tagState.HorizontalPosition;
                HorizontalOffset = tagState.HorizontalOffset;
                VerticalPosition = tagState.VerticalPosition;
                VerticalOffset = tagState.VerticalOffset;
            }
        }

        public override CategoryConfigurationState GetState()
        {
            return new TagCategoryConfigurationState
            {
                IsSelected = IsSelected,
                OffsetFrom = OffsetFrom,
                CategorySpecifiedState = RevitBuiltInCategory.CategorySpecifiedState,
                RevitBuiltInCategory = RevitBuiltInCategory.BuiltInCategory,
                SelectedElementType = SelectedElementType?.DisplayName ?? string.Empty,
                TagType = TagType,
                AttachedTagBaseFrom = AttachedTagBaseFrom,
                FreeTagTypeOrientation = FreeTagTypeOrientation,
                HorizontalPosition = HorizontalPosition,
                HorizontalOffset = HorizontalOffset,
                VerticalPosition = VerticalPosition,
                VerticalOffset = VerticalOffset
            };
        }
    }
}
