namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Продукт, для которого предназначен плагин или лицензия
    /// </summary>
    public enum ProductFor
    {
        AutoCAD,

        Revit,

        Renga,

        nanoCAD
    }
}
