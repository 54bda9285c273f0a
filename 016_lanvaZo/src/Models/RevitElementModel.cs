namespace lanvaZo.Models;

using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

/// <summary>
/// Revit element model
/// </summary>
public class RevitElementModel : ObservableObject
{
    private bool _isValid = true;

    /// <summary>
    /// Gets or sets revit element name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets revit element id
    /// </summary>
    public ElementId Id { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether create sheet
    /// </summary>
    public bool CreateSheet { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether revit element id is valid
    /// </summary>
    public bool IsValid
    {
        get => _isValid;
        // Change notification is raised on every set, even when the value is unchanged.
        set
        {
            _isValid = value;
            OnPropertyChanged(nameof(IsValid));
        }
    }
}
