namespace zenneTec.Models;

using System.Globalization;
using System.Linq;
using ModPlusAPI.Mvvm;
using RenbeRia.Utils;

/// <summary>
/// A row of the tap size check window: one mismatch with the sizes in millimetres, checked to be fixed
/// </summary>
public class TapSizeMismatchRow : ObservableObject
{
    private bool _isChecked = true;

    public TapSizeMismatchRow(TapSizeMismatch mismatch, string familyName)
    {
        Mismatch = mismatch;
        FamilyName = familyName;
        TapSize = ToText(mismatch.TapSizes, mismatch.Shape == Autodesk.Revit.DB.ConnectorProfileType.Round);
        PipeSize = ToText(mismatch.PipeSizes, mismatch.Shape == Autodesk.Revit.DB.ConnectorProfileType.Round);
    }

    public TapSizeMismatch Mismatch { get; }

    public string FamilyName { get; }

    public string TapId => Mismatch.TapId.ToString();

    public string TapSize { get; }

    public string PipeSize { get; }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A diameter for a round section (twice the radius), else width x height
    /// </summary>
    private static string ToText(double[] sizes, bool isRound) =>
        string.Join(" x ", sizes.Select(s => (isRound ? s * 2 : s).FtToMm().ToString("0.#", CultureInfo.InvariantCulture)));
}
