namespace zenneTec.Contexts;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Models;

/// <summary>
/// Context of the tap size check window: the mismatches found, the tap of a row shown in the model, and the
/// checked rows fixed
/// </summary>
public class TapSizeCheckContext : ObservableObject
{
    private readonly IClosable _window;
    private readonly Document _document;
    private readonly Action<List<TapSizeMismatch>> _fixAll;

    public TapSizeCheckContext(
        List<TapSizeMismatchRow> rows, IClosable window, Document document, Action<List<TapSizeMismatch>> fixAll)
    {
        Rows = rows;
        _window = window;
        _document = document;
        _fixAll = fixAll;
    }

    public List<TapSizeMismatchRow> Rows { get; }

    /// <summary>
    /// Selects the tap of the row and shows it
    /// </summary>
    public ICommand ShowTapCommand => new RelayCommand<TapSizeMismatchRow>(row =>
    {
        var uiDocument = new UIDocument(_document);
        uiDocument.Selection.SetElementIds(new List<ElementId> { row.Mismatch.TapId });
        uiDocument.ShowElements(row.Mismatch.TapId);
    });

    /// <summary>
    /// Closes the window and fixes the checked rows
    /// </summary>
    public ICommand FixCommand => new RelayCommand(
        () =>
        {
            _window.Close();
            _fixAll(Rows.Where(r => r.IsChecked).Select(r => r.Mismatch).ToList());
        },
        _ => Rows.Any(r => r.IsChecked));
}
