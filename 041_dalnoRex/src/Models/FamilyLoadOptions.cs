namespace dalnoRex.Models;

using Autodesk.Revit.DB;

/// <summary>
/// Загрузка семейства обратно в проект: существующее семейство перезаписывается вместе со значениями
/// его параметров
/// </summary>
public class FamilyLoadOptions : IFamilyLoadOptions
{
    /// <inheritdoc />
    public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
    {
        overwriteParameterValues = true;
        return true;
    }
}
