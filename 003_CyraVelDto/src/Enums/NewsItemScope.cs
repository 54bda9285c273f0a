namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Продукт, для которого показывать новость
    /// </summary>
    public enum NewsItemScope
    {
        All,

        AutoCAD,

        Revit,

        Renga
    }
}
