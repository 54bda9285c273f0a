/*
 * Lists every Level in the active Revit document, sorted by project elevation, as checkable
 * wrappers, and reports whether any is checked so a split by levels can proceed. Offset is not
 * kept in a field; each get and set goes to user configuration. A view activated in a document
 * with a different hash code rebuilds the list, so earlier checks are lost.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Enums;
using ixriDor.Models;

namespace ixriDor.DataContexts.SplitMethodContexts;

public class ByLevelsContext : ObservableObject, ISplitMethodContext
{
    /// <summary>
    /// Hash code of the document the levels were last read from, compared in
    /// UiApplicationOnViewActivated to tell a document switch from a view change.
    /// </summary>
    private int _currentDocHashCode;

    private readonly UserConfigFileUtils _userConfigFileUtils;

    public ObservableCollection<LevelWrapper> Levels { get; } = new();

    public ByLevelsContext(UserConfigFileUtils userConfigFileUtils)
    {
        _currentDocHashCode = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode();
        _userConfigFileUtils = userConfigFileUtils;
        FillLevels();
    }

    public SplitMethod SplitMethod => SplitMethod.ByLevels;

    public string SplitMethodName => Language.GetItem("t7");

    public double Offset
    {
        // Falls back to 0 when no Offset has been saved.
        get => _userConfigFileUtils.GetValue(0, nameof(Offset));
        set
        {
            _userConfigFileUtils.SetValue(value, nameof(Offset));
            OnPropertyChanged(nameof(Offset));
        }
    }

    /// <summary>
    /// False for a document with no levels.
    /// </summary>
    public bool CanProcess => Levels.Any(l => l.IsChecked);

    /// <summary>
    /// Each get builds a new RelayCommand.
    /// </summary>
    public ICommand CheckAll => new RelayCommand(
        () =>
        {
            foreach (var level in Levels)
            {
                level.IsChecked = true;
            }
        });

    public ICommand UncheckAll => new RelayCommand(
        () =>
        {
            foreach (var level in Levels)
            {
                level.IsChecked = false;
            }
        });

    private void FillLevels()
    {
        // Clearing first keeps a rebuild from mixing levels of two documents; the dropped wrappers
        // keep their handlers but are no longer listed.
        Levels.Clear();
        foreach (var levelWrapper in new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                     .OfClass(typeof(Level))
                     .OfType<Level>()
                     .OrderBy(l => l.ProjectElevation)
                     .Select(l => new LevelWrapper(l)))
        {
            // Any property change of a wrapper, not only its check state, makes bindings re-query
            // CanProcess.
            levelWrapper.PropertyChanged += (_, _) => OnPropertyChanged(nameof(CanProcess));
            Levels.Add(levelWrapper);
        }
    }

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e)
    {
        var newHashCode = e.Document.GetHashCode();
        // Switching views within the same document keeps the list and its checks.
        if (newHashCode != _currentDocHashCode)
        {
            FillLevels();
            _currentDocHashCode = newHashCode;
        }
    }
}
