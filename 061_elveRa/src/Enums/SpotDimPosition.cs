namespace elveRa.Enums
{
    /// <summary>
    /// Позиция выноски
    /// </summary>
    public enum SpotDimPosition
    {
        /// <summary>
        /// Размещать отметки выноской верхних и нижних граней
        /// </summary>
        TopAndBottomFaces,
        
        /// <summary>
        /// Размещать отметки выноской только верхних граней
        /// </summary>
        OnlyTopFace,
        
        /// <summary>
        /// Размещать отметки выноской только нижних граней
        /// </summary>
        OnlyBottomFace,
    }
}
