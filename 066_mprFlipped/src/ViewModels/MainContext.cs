namespace mprFlipped.ViewModels;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Model;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows.Controls;
using RenbeRia;
using Services;

/// <summary>
/// Window context: the tree of mirrored instances found by the last search, and the fix of the checked ones.
/// </summary>
public class MainContext : ObservableObject
{
    private readonly FlippedElementServices _flippedElementServices = new();
    private List<CategoryWrapper> _categories = new();
    private ButtonWithOptionsArgs _lastSearchArgs;

    /// <summary>
    /// Categories of the mirrored instances
    /// </summary>
    public List<CategoryWrapper> Categories
    {
        get => _categories;
        private set
        {
            _categories = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Search in the active view or in the whole model
    /// </summary>
    public ICommand SearchCommand => new RelayCommand<ButtonWithOptionsArgs>(args => SafeExecute.Execute(() =>
    {
        _lastSearchArgs = args;
        Categories = _flippedElementServices.GetFlippedElements(args).ToList();
    }));

    /// <summary>
    /// Flips back the checked instances, shows what was done and searches again.
    /// </summary>
    public ICommand FixCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        var resultService = new ResultService();
        _flippedElementServices.FixAllFamilies(GetCheckedInstances(), resultService);
        resultService.Show(ModPlus.GetRevitWindowHandle());
        Categories = _flippedElementServices.GetFlippedElements(_lastSearchArgs).ToList();
    }), _ => GetCheckedInstances().Any());

    /// <summary>
    /// Selects in the model the instances of a tree item (category, family, flip group or instance).
    /// </summary>
    public ICommand SelectCommand => new RelayCommand<object>(item => SafeExecute.Execute(() =>
    {
        var ids = item switch
        {
            CategoryWrapper categoryWrapper => categoryWrapper.GetElementIds(),
            FamilyWrapper familyWrapper => familyWrapper.GetElementIds(),
            FlipWrapper flipWrapper => flipWrapper.GetElementIds(),
            InstanceWrapper instanceWrapper => new[] { instanceWrapper.Id },
            _ => Enumerable.Empty<ElementId>()
        };
        ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids.ToList());
    }));

    private List<InstanceWrapper> GetCheckedInstances() =>
        Categories
            .SelectMany(c => c.FamilyWrappers)
            .SelectMany(f => f.FlipWrappers)
            .SelectMany(f => f.FlippedInstances)
            .Where(i => i.IsFix)
            .ToList();
}
