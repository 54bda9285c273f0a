namespace lanvaZo.Models;

using Autodesk.Revit.DB;
using lanvaZo.Wrappers;

/// <summary>
/// Model for build section
/// </summary>
public class BbResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BbResult"/> class.
    /// </summary>
    /// <param name="sourceElement">Source element</param>
    public BbResult(Wrapper sourceElement) => SourceElement = sourceElement;

    /// <summary>
    /// Gets source element wrapper
    /// </summary>
    public Wrapper SourceElement { get; }

    /// <summary>
    /// Gets or sets bounding box
    /// </summary>
    public BoundingBoxXYZ? BB { get; set; }

    /// <summary>
    /// Gets or sets section line
    /// </summary>
    public Line? Line { get; set; }

    /// <summary>
    /// Gets or sets section view
    /// </summary>
    public View? View { get; set; }

    /// <summary>
    /// Gets or sets view direction
    /// </summary>
    public XYZ? ViewDirection { get; set; }

    /// <summary>
    /// Gets or sets crop curve in section view
    /// </summary>
    public CurveLoop? CropShape { get; set; }

    /// <summary>
    /// Gets or sets bottom left point
    /// </summary>
    public XYZ? BottomLeftPoint { get; set; }

    /// <summary>
    /// Gets or sets bottom right point
    /// </summary>
    public XYZ? BottomRightPoint { get; set; }

    /// <summary>
    /// Gets or sets top right point
    /// </summary>
    public XYZ? TopRightPoint { get; set; }

    /// <summary>
    /// Gets or sets top left point
    /// </summary>
    public XYZ? TopLeftPoint { get; set; }
}
