/*
 * Five values: from model, opened families, file, project browser, current family.
 */
namespace dalnoRex.Enums
{
    /// <summary>
    /// Источник семейств
    /// </summary>
    public enum FamilySource
    {
        FromModel,
        OpenedFamilies,
        File,
        ProjectBrowser,
        CurrentFamily
    }
}
