namespace lanvaZo.Models;

using Autodesk.Revit.DB;

/// <summary>
/// Static settings of plugin
/// </summary>
public static class PluginSettings
{
    static PluginSettings()
    {
        // Boundaries are measured at wall finish faces, and free boundary faces are kept.
        SpatialElementBoundaryOptions = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish, StoreFreeBoundaryFaces = true
        };
    }

    /// <summary>
    /// Gets extra size of element outline
    /// </summary>
    public static double ExtraSizeForOutLine => 100;

    /// <summary>
    /// Gets spatial element boundary options
    /// </summary>
    public static SpatialElementBoundaryOptions SpatialElementBoundaryOptions { get; }
}
