namespace norroLio.Enums
{
    /// <summary>
    /// Revit link <see cref="norroLio.Models.RevitLinkSettings.RevitLinkOverrideSettings"/> property
    /// </summary>
    public enum RevitLinkProp
    {
        /// <summary>
        /// Visible
        /// </summary>
        Visible = 0,

        /// <summary>
        /// See <see cref="Autodesk.Revit.DB.RevitLinkGraphicsSettings.LinkVisibilityType"/>
        /// </summary>
        VisibilityType = 1
    }
}
