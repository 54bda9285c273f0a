namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Расположение геометрии относительно области
    /// </summary>
    public enum PlacementInAreaState
    {
        /// <summary>
        /// Геометрия полностью внутри области
        /// </summary>
        Inside,

        /// <summary>
        /// Геометрия полностью вне области
        /// </summary>
        Outside,

        /// <summary>
        /// Геометрия частично выходит за область
        /// </summary>
        PartialOutside
    }
}
