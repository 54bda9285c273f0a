namespace belviRex.Enums
{
    /// <summary>
    /// Способ определения нахождения элемента в теле
    /// </summary>
    public enum SolidIntersectionAlgorithm
    {
        /// <summary>
        /// Лучами из точек элемента
        /// </summary>
        ByRays,

        /// <summary>
        /// Пересечением тел
        /// </summary>
        BySolids
    }
}
