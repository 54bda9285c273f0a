namespace pelleLia.Enums
{
    /// <summary>
    /// Ориентация нижней сетки относительно верхней
    /// </summary>
    public enum BottomMeshOrientation
    {
        /// <summary>
        /// Направлена так же, как верхняя
        /// </summary>
        CoDirected = 0,

        /// <summary>
        /// Зеркальна верхней
        /// </summary>
        Mirrored = 1
    }
}
