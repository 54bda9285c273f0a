using ModPlusAPI.Abstractions;
using elveRa.Enums;

namespace elveRa.Models.States
{
    /// <summary>
    /// Конфигурация для определенной категории для марок
    /// </summary>
    public class TagCategoryConfigurationState : CategoryConfigurationState, ICloneable<TagCategoryConfigurationState>
    {
        /// <summary>
        /// Tags default to free placement, 8 units offset on each axis, and left orientation for
        /// both attached and free tags.
        /// </summary>
        public TagCategoryConfigurationState()
        {
            HorizontalOffset = 8;
            VerticalOffset = 8;
            TagType = TagType.Free;
            AttachedTagBaseFrom = AttachedTagBaseFrom.ByLeft;
            // Shares the AttachedTagBaseFrom enum, so the free tag's direction uses the same four
            // values as the attached base.
            FreeTagTypeOrientation = AttachedTagBaseFrom.ByLeft;
        }

        /// <summary>
        /// Тип марки
        /// </summary>
        public TagType TagType { get; set; }

        /// <summary>
        /// Расположение прикрепленного тега относительно метки-адаптера
        /// </summary>
        public AttachedTagBaseFrom AttachedTagBaseFrom { get; set; }

        /// <summary>
        /// Ориентация точки привязки марки от точки метки-адаптера
        /// </summary>
        public AttachedTagBaseFrom FreeTagTypeOrientation { get; set; }

        /// <summary>
        /// Горизонтальное положение относительно точки привязки
        /// </summary>
        public HorizontalPosition HorizontalPosition { get; set; }

        /// <summary>
        /// Смещение по горизонтали относительно точки привязки
        /// </summary>
        public int HorizontalOffset { get; set; }

        /// <summary>
        /// Вертикальное положение относительно точки привязки
        /// </summary>
        public VerticalPosition VerticalPosition { get; set; }

        /// <summary>
        /// Смещение по вертикали относительно точки привязки
        /// </summary>
        public int VerticalOffset { get; set; }

        /// <summary>
        /// Every configurable property must be listed here; any property left out reverts to its
        /// constructor default in the copy.
        /// </summary>
        public TagCategoryConfigurationState Clone()
        {
            return new TagCategoryConfigurationState
            {
                HorizontalOffset = HorizontalOffset,
                HorizontalPosition = HorizontalPosition,
                VerticalPosition = VerticalPosition,
                AttachedTagBaseFrom = AttachedTagBaseFrom,
                FreeTagTypeOrientation = FreeTagTypeOrientation,
                TagType = TagType,
                VerticalOffset = VerticalOffset,
                SelectedElementType = SelectedElementType,
                OffsetFrom = OffsetFrom,
                CategorySpecifiedState = CategorySpecifiedState,
                IsSelected = IsSelected,
                RevitBuiltInCategory = RevitBuiltInCategory
            };
        }
    }
}
