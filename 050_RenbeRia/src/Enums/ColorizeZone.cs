namespace RenbeRia.Enums
{
    /// <summary>
    /// Что переопределяется в графике элемента на виде
    /// </summary>
    public enum ColorizeZone
    {
        /// <summary>
        /// Поверхности, разрезы и линии
        /// </summary>
        All,

        /// <summary>
        /// Только линии (проекции и разреза)
        /// </summary>
        Edges,

        /// <summary>
        /// Только поверхности и разрезы (штриховки и прозрачность)
        /// </summary>
        Zone,

        /// <summary>
        /// Только поверхности и разрезы: сплошная заливка цветом
        /// </summary>
        Surfaces,

        /// <summary>
        /// Линии проекции и разреза (то же, что <see cref="Edges"/>)
        /// </summary>
        Projection = Edges,

        /// <summary>
        /// Заливка поверхностей и разрезов (то же, что <see cref="Surfaces"/>)
        /// </summary>
        Surface = Surfaces
    }
}
