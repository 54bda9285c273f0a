namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Продукт, для которого предназначен плагин
    /// </summary>
    public enum SupportedProduct
    {
        /// <summary>AutoCAD</summary>
        AutoCAD,

        /// <summary>Revit</summary>
        Revit,

        /// <summary>Renga</summary>
        Renga,

        /// <summary>nanoCAD</summary>
        nanoCAD,

        /// <summary>Renga любой версии (то же, что <see cref="Renga"/>)</summary>
        RengaAny = Renga
    }
}
